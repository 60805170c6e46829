/*
 * Runs each real server against a loopback client standing in for the phone: UDP datagrams to
 * App.UDP_PORT for Wi-Fi, and a TCP connection to RfcommServiceProvider.Port for Bluetooth.
 * Statuses are queued as Callback reports them, and KeyboardOutput captures the keys the commands
 * produce.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Windows.Devices.Bluetooth.Rfcomm;
using Xunit;

namespace VoiceAutocadPC.Tests
{
    /// <summary>
    /// Each server joined to the key sender as MainWindow joins them: a non-empty command from
    /// Callback goes to keyPresses.
    /// </summary>
    public class ConnectionTests
    {
        private readonly SendKeyEvents keys = new SendKeyEvents();
        /// <summary>
        /// Callback fires on the servers' threads, so statuses go into a blocking queue that the
        /// test thread takes from in arrival order.
        /// </summary>
        private readonly BlockingCollection<string> statuses = new BlockingCollection<string>();

        private void OnStatusUpdate(string command, string status)
        {
            statuses.Add(status);
            if (!string.IsNullOrEmpty(command))
            {
                keys.keyPresses(command);
            }
        }

        private string NextStatus()
        {
            // Gives up after 10 seconds so a missing status fails the test instead of hanging it.
            Assert.True(statuses.TryTake(out string status, TimeSpan.FromSeconds(10)), "no status reported");
            return status;
        }

        [Fact]
        public void WifiDatagramsArePressedAsCommands()
        {
            using (var output = new KeyboardOutput())
            using (var phone = new UdpClient())
            {
                var wifi = new WifiServer();
                wifi.Callback += OnStatusUpdate;
                wifi.StartListening();
                var server = new IPEndPoint(IPAddress.Loopback, App.UDP_PORT);
                // The byte counts match the ASCII lengths: "Esc" is 3 bytes and "line" is 4.
                phone.Send(Encoding.ASCII.GetBytes("Esc"), 3, server);
                output.WaitFor("KeyPress ESCAPE");
                phone.Send(Encoding.ASCII.GetBytes("line"), 4, server);
                output.WaitFor("TextEntry LINE", "KeyPress RETURN");
                // This takes the status of the first datagram; the second one's status stays
                // queued and unread.
                Assert.Equal("Command received over Wifi", NextStatus());
                wifi.StopListening();
            }
        }

        [Fact]
        public void BluetoothCommandsArePressedUntilThePhoneCloses()
        {
            using (var output = new KeyboardOutput())
            using (var phone = new TcpClient())
            {
                var bluetooth = new BluetoothServer();
                bluetooth.Callback += OnStatusUpdate;
                bluetooth.Listen();
                Assert.Equal("Waiting for connection", NextStatus());

                phone.Connect(IPAddress.Loopback, RfcommServiceProvider.Port);
                Assert.Equal("Connected using Bluetooth", NextStatus());
                NetworkStream stream = phone.GetStream();
                // One command is split over two writes with a pause, so it most likely arrives in
                // two reads. The single CONTROL+VK_Z press expected below means the server must
                // join the pieces up to the "|".
                stream.Write(Encoding.ASCII.GetBytes("Ctrl+"), 0, 5);
                Thread.Sleep(200);
                stream.Write(Encoding.ASCII.GetBytes("Z|"), 0, 2);
                Assert.Equal("Command received via Bluetooth", NextStatus());
                output.WaitFor("ModifiedKeyStroke CONTROL+VK_Z");

                // The phone expects exactly the seven ASCII bytes "ABCDEFG" from Send.
                bluetooth.Send();
                var sent = new byte[7];
                // 10000 ms makes a missing reply fail the read instead of blocking forever.
                stream.ReadTimeout = 10000;
                Assert.Equal(7, stream.Read(sent, 0, 7));
                Assert.Equal("ABCDEFG", Encoding.ASCII.GetString(sent));

                // Closing the client ends the server's read with no data, which the server reports
                // as a lost connection.
                phone.Close();
                Assert.Equal("Lost bluetooth connection. Bluetooth disconnected, press start button again to start listening..", NextStatus());
            }
        }
    }
}
