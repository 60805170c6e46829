/*
 * Stand-in for the Windows Runtime types BluetoothServer calls (Microsoft.Windows.SDK.Contracts),
 * and so for the Bluetooth radio: an RFCOMM connection is a TCP connection to 127.0.0.1 on
 * RfcommServiceProvider.Port. Binding the listener listens there; each client that connects
 * raises ConnectionReceived with a StreamSocket over that connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        /// <summary>
        /// The number of bytes the buffer holds; after a read, the number read.
        /// </summary>
        uint Length { get; }
    }

    internal class ArrayBuffer : IBuffer
    {
        public readonly byte[] Data;

        public ArrayBuffer(byte[] data)
        {
            Data = data;
            Length = (uint)data.Length;
        }

        public uint Length { get; set; }
    }

    public enum InputStreamOptions
    {
        Partial = 1
    }

    public enum UnicodeEncoding
    {
        Utf8 = 0
    }

    public interface IInputStream : IDisposable
    {
        /// <summary>
        /// Fills the buffer with what has arrived, at most count bytes; with Partial it completes
        /// as soon as some data is there, and with nothing when the peer has closed.
        /// </summary>
        Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        Task<uint> WriteAsync(IBuffer buffer);
    }

    public class DataWriter
    {
        private readonly MemoryStream written = new MemoryStream();

        public UnicodeEncoding UnicodeEncoding { get; set; }

        public void WriteByte(byte value)
        {
            written.WriteByte(value);
        }

        public void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            written.Write(bytes, 0, bytes.Length);
        }

        public IBuffer DetachBuffer()
        {
            IBuffer buffer = new ArrayBuffer(written.ToArray());
            written.SetLength(0);
            return buffer;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// A buffer over the array itself, so that a read into it fills the array.
        /// </summary>
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ArrayBuffer(source);
        }
    }
}

namespace Windows.Networking.Sockets
{
    public enum SocketProtectionLevel
    {
        BluetoothEncryptionAllowNullAuthentication = 3
    }

    public class StreamSocketListenerConnectionReceivedEventArgs
    {
        public StreamSocket Socket { get; internal set; }
    }

    public class StreamSocketListener : IDisposable
    {
        private TcpListener listener;

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        public Task BindServiceNameAsync(string localServiceName, SocketProtectionLevel protectionLevel)
        {
            listener = new TcpListener(IPAddress.Loopback, Windows.Devices.Bluetooth.Rfcomm.RfcommServiceProvider.Port);
            listener.Start();
            AcceptLoop(listener);
            return Task.CompletedTask;
        }

        private async void AcceptLoop(TcpListener listening)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listening.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // Disposing the listener ends the wait for the next client.
                    return;
                }
                ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs { Socket = new StreamSocket(client) });
            }
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }

    public class StreamSocket : IDisposable
    {
        private readonly TcpClient client;
        private readonly SocketStream stream;

        internal StreamSocket(TcpClient client)
        {
            this.client = client;
            stream = new SocketStream(client.GetStream());
        }

        public IInputStream InputStream => stream;

        public IOutputStream OutputStream => stream;

        public void Dispose()
        {
            client.Close();
        }

        private class SocketStream : IInputStream, IOutputStream
        {
            private readonly NetworkStream network;

            public SocketStream(NetworkStream network)
            {
                this.network = network;
            }

            public async Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
            {
                ArrayBuffer filled = (ArrayBuffer)buffer;
                filled.Length = (uint)await network.ReadAsync(filled.Data, 0, (int)Math.Min(count, (uint)filled.Data.Length));
                return filled;
            }

            public async Task<uint> WriteAsync(IBuffer buffer)
            {
                byte[] data = ((ArrayBuffer)buffer).Data;
                await network.WriteAsync(data, 0, data.Length);
                return (uint)data.Length;
            }

            public void Dispose()
            {
                network.Dispose();
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public class RfcommServiceId
    {
        private readonly Guid uuid;

        private RfcommServiceId(Guid uuid)
        {
            this.uuid = uuid;
        }

        public static RfcommServiceId FromUuid(Guid uuid)
        {
            return new RfcommServiceId(uuid);
        }

        public string AsString()
        {
            return uuid.ToString("B");
        }
    }

    public class RfcommServiceProvider
    {
        /// <summary>
        /// The loopback TCP port that stands for the Bluetooth radio.
        /// </summary>
        public const int Port = 12556;

        private RfcommServiceProvider(RfcommServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        public RfcommServiceId ServiceId { get; }

        public IDictionary<uint, IBuffer> SdpRawAttributes { get; } = new Dictionary<uint, IBuffer>();

        public static Task<RfcommServiceProvider> CreateAsync(RfcommServiceId serviceId)
        {
            return Task.FromResult(new RfcommServiceProvider(serviceId));
        }

        /// <summary>
        /// The listener is reachable once bound; there is no radio to make discoverable.
        /// </summary>
        public void StartAdvertising(StreamSocketListener listener, bool radioDiscoverable)
        {
        }

        public void StopAdvertising()
        {
        }
    }
}
