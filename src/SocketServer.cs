using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SantaKey
{
    /// <summary>
    /// TCP server on 127.0.0.1 that sends every scan to all connected clients
    /// </summary>
    public class SocketServer
    {
        public const int Port = 9876;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// Constructor - starts listening and accepts clients in the background for the program's life
        /// </summary>
        public SocketServer()
        {
            listener.Start();
            var acceptThread = new Thread(AcceptClients) { IsBackground = true };
            acceptThread.Start();
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                lock (clients)
                {
                    clients.Add(client);
                }
            }
        }

        /// <summary>
        /// Send the text as one line to every client; a client whose connection is gone is dropped
        /// </summary>
        public void broadcastToClients(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text + "\r\n");
            lock (clients)
            {
                foreach (var client in clients.ToList())
                {
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        client.Close();
                        clients.Remove(client);
                    }
                }
            }
        }
    }
}
