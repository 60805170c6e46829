/*
 * Runs a single-connection Bluetooth RFCOMM server on WinRT and reports progress through the
 * Callback event. Listen creates the service provider, binds a StreamSocketListener to its service
 * id, adds an SDP attribute and starts advertising. The first incoming connection is taken in
 * OnConnectionReceived, which drops the listener so no second client is accepted.
 * ReceiveStringLoop then reads chunks, turns the text before the first '|' into a command for
 * Callback and starts the next read. Disconnect tears down socket, listener and provider. Callback
 * is raised without a null check, so a handler must be attached before Listen.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using VoiceAutocadPC;

using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace VoiceAutocadPC
{
    class BluetoothServer
    {
        /// <summary>
        /// Handlers get the received command, which is empty for plain status messages, and a
        /// human-readable status line.
        /// </summary>
        public delegate void CallbackStatusUpdate(string command, string status);
        public event CallbackStatusUpdate Callback;

        /// <summary>
        /// HResult compared in Listen to tell a switched-off or missing adapter apart from other
        /// failures.
        /// </summary>
        private const int E_DEVICE_NOT_AVAILABLE = unchecked((int)0x800710DF);

        /// <summary>
        /// These fields are shared between listening, reading and Disconnect; each is null when not
        /// in use, which Disconnect relies on.
        /// </summary>
        private StreamSocket socket;
        private RfcommServiceProvider rfcommProvider;
        private StreamSocketListener socketListener;

        public BluetoothServer()
        {
        }

        public void OnConnectionReceived(
                        StreamSocketListener sender,
                        StreamSocketListenerConnectionReceivedEventArgs args)
        {
            // The listener is disposed first so that only this one connection is served; listening
            // again needs a new call to Listen.
            socketListener.Dispose();
            socketListener = null;

            try
            {
                socket = args.Socket;
                Console.WriteLine("connection received");

                Callback("", "Connected using Bluetooth");

                // Started without waiting; it returns at its first read and continues on its own.
                ReceiveStringLoop(socket.InputStream);
            }
            catch (Exception e)
            {
                Disconnect("");
                Console.WriteLine("OnConnectionReceived exception");
            }
        }

        public async void Listen()
        {
            if (true)
            {
                try
                {
                    rfcommProvider = await RfcommServiceProvider.CreateAsync(RfcommServiceId.FromUuid(Guid.Parse("00001101-0000-1000-8000-00805F9B34FB")));
                }
                catch (Exception e)
                {
                    // Only the device-not-available case is reported and ends quietly; any other
                    // failure is rethrown out of this async void method.
                    if (e.HResult == E_DEVICE_NOT_AVAILABLE)
                    {
                        Callback("", "Error, Bluetooth might be turned off");
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Create a listener for this service and start listening
                socketListener = new StreamSocketListener();
                socketListener.ConnectionReceived += OnConnectionReceived;
                // Binding must come before StartAdvertising, which takes the bound listener.
                await socketListener.BindServiceNameAsync(rfcommProvider.ServiceId.AsString(), SocketProtectionLevel.BluetoothEncryptionAllowNullAuthentication);

                // Set the SDP attributes and start advertising
                InitializeServiceSdpAttributes(rfcommProvider);
                try { 
                    // true makes the radio discoverable; if advertising fails, the method returns
                    // without reporting a status.
                    rfcommProvider.StartAdvertising(socketListener, true);
                    Console.WriteLine("StartAdvertising");

                    Callback("", "Waiting for connection");
                } catch (Exception)
                {
                    return;
                }
            }
        }

        private void InitializeServiceSdpAttributes(RfcommServiceProvider rfcommProvider)
        {
            // Builds one raw SDP attribute value: a type byte, a length byte and the UTF-8 text,
            // stored under attribute id 256. The length byte is the character count, which equals
            // the byte count here because the text is ASCII: 21 characters give a length byte of
            // 21.
            DataWriter writer = new DataWriter();

            // First write the attribute type
            writer.WriteByte(37);

            // Then write the data
            writer.WriteByte((byte)"BluetoothMusicConnect".Length);
            writer.UnicodeEncoding = Windows.Storage.Streams.UnicodeEncoding.Utf8;
            writer.WriteString("BluetoothMusicConnect");

            // Set the SDP Attribute on the RFCOMM Service Provider
            rfcommProvider.SdpRawAttributes.Add(256u, writer.DetachBuffer());
        }

        public async void Send()
        {
            Console.WriteLine("Send");
            if (socket != null)
            {
                // Writes a fixed test string; nothing is sent when no client is connected.
                string message = "ABCDEFG";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message);
                await socket.OutputStream.WriteAsync(buffer.AsBuffer());
                Console.WriteLine("Sent");
            }
        }

        private async void ReceiveStringLoop(IInputStream inputStream)
        {

            // Each read fills at most 256 bytes. With Partial, the read completes as soon as some
            // data arrives, and the whole buffer is decoded, so unfilled bytes stay in the string
            // as NUL characters.
            byte[] receiveBuffer2 = new byte[256];
            try
            {
                await inputStream.ReadAsync(receiveBuffer2.AsBuffer(), 256, InputStreamOptions.Partial);
                string msg = Encoding.GetEncoding("ASCII").GetString(receiveBuffer2);

                // For example, a chunk holding "LINE|" yields the command "LINE"; only the text
                // before the first '|' in a read is used. A read without any '|', including one
                // that returns no data, ends the connection.
                if (msg != null && msg.Contains("|"))
                {
                    string[] parts = msg.Split('|');
                    if (parts != null && parts.Length > 0)
                    {
                        string command = parts[0];
                        Console.WriteLine("Receive: " + command);

                        Callback(command, "Command received via Bluetooth");

                        // The next read is started by calling this method again, so the loop runs
                        // as long as each chunk contains a separator.
                        ReceiveStringLoop(inputStream);
                    }
                }
                else
                {
                    Disconnect("Lost bluetooth connection");
                }
                receiveBuffer2 = null;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.ToString());
                // If socket is already null, Disconnect has run and the error is only logged;
                // otherwise the failed read triggers Disconnect.
                lock (this)
                {
                    if (socket == null)
                    {
                        if ((uint)ex.HResult == 0x80072745)
                            Console.WriteLine("Disconnect triggered by remote device");

                        if ((uint)ex.HResult == 0x800703E3)
                            Console.WriteLine("IO Operation suspended");
                    }
                    else
                    {
                        Disconnect("Read stream failed with error: " + ex.Message);
                    }
                }
            }
        }

        public void Disconnect(string str)
        {
            // The status is always reported, even when nothing is left to close.
            Callback("", "Bluetooth disconnected, press start button again to start listening..");

            // Each resource is released and set to null, so a second call skips it; the streams
            // are disposed before the socket itself.
            if (rfcommProvider != null)
            {
                rfcommProvider.StopAdvertising();
                rfcommProvider = null;
            }

            if (socketListener != null)
            {
                socketListener.Dispose();
                socketListener = null;
            }

            if (socket != null)
            {
                if (socket.InputStream != null)
                {
                    socket.InputStream.Dispose();
                }

                if (socket.OutputStream != null)
                {
                    socket.OutputStream.Dispose();
                }

                socket.Dispose();
                socket = null;
            }
        }
    }
}
