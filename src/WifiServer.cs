using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace VoiceAutocadPC
{
    public class WifiServer
    {
        public delegate void CallbackStatusUpdate(string command, string status);
        public event CallbackStatusUpdate Callback;

        private readonly UdpClient udp = new UdpClient(App.UDP_PORT);
        private bool started;
        
        public void StartListening()
        {
            started = true;
            ListenRecursively();
        }

        private void ListenRecursively() {
            if (started)
            {
                udp.BeginReceive(Receive, new object());
            }
        }
        
        private void Receive(IAsyncResult ar)
        {
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, App.UDP_PORT);
                byte[] bytes = udp.EndReceive(ar, ref ip);

                string message = Encoding.ASCII.GetString(bytes);
                Console.WriteLine("Received: " + message);
                Callback(message, "Command received over Wifi");
            } catch (Exception e)
            {
                Console.WriteLine("Received: exception " + e);
            }

            ListenRecursively();
        }

        public void StopListening()
        {
            started = false;
        }
    }
}
