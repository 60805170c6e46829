/*
 * Runs a single-connection Bluetooth RFCOMM server on WinRT and reports progress through the
 * Callback event. Listen creates the service provider, binds a StreamSocketListener to its service
 * id, adds an SDP attribute and starts advertising. The first incoming connection is taken in
 * OnConnectionReceived, which drops the listener so no second client is accepted.
 * ReceiveStringLoop then reads chunks, turns each text that ends in '|' into a command for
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

        /// <summary>
        /// Text received after the last '|', the start of a command that the next read completes.
        /// </summary>
        private string received;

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
                received = "";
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
                // true makes the radio discoverable; if advertising fails, Disconnect releases
                // the listener and provider and reports why.
                rfcommProvider.StartAdvertising(socketListener, true);
                Console.WriteLine("StartAdvertising");

                Callback("", "Waiting for connection");
            } catch (Exception e)
            {
                Disconnect("Advertising failed: " + e.Message);
                return;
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
            // data arrives, and only the bytes read are decoded, after the text kept from before.
            byte[] receiveBuffer = new byte[256];
            try
            {
                IBuffer chunk = await inputStream.ReadAsync(receiveBuffer.AsBuffer(), 256, InputStreamOptions.Partial);
                string msg = received + Encoding.GetEncoding("ASCII").GetString(receiveBuffer, 0, (int)chunk.Length);

                // For example, "LINE|CIRCLE|" yields the commands "LINE" and "CIRCLE", and so do
                // "LI" and "NE|CIRCLE|" read one after the other: the text after the last '|' is
                // kept for the next read. A read that returns no data ends the connection.
                if (msg != null && msg.Contains("|"))
                {
                    string[] parts = msg.Split('|');
                    if (parts != null && parts.Length > 0)
                    {
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            string command = parts[i];
                            Console.WriteLine("Receive: " + command);

                            Callback(command, "Command received via Bluetooth");
                        }
                        received = parts[parts.Length - 1];

                        // The next read is started by calling this method again, so the loop runs
                        // until a read returns no data or fails.
                        ReceiveStringLoop(inputStream);
                    }
                }
                else if (chunk.Length > 0)
                {
                    received = msg;
                    ReceiveStringLoop(inputStream);
                }
                else
                {
                    Disconnect("Lost bluetooth connection");
                }
                receiveBuffer = null;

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
            // The status, after the reason when there is one, is always reported, even when
            // nothing is left to close.
            Callback("", (str == "" ? "" : str + ". ") + "Bluetooth disconnected, press start button again to start listening..");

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
