/*
 * Listens on a TCP address and accepts connections on a background thread that the constructor
 * starts. Each accepted socket becomes a Client with a random seed below XorKey.Length, and that
 * seed is sent to it at once in NC_MISC_SEED_ACK. Stop sets the stopped flag before closing the
 * listener, so the accept loop ends instead of retrying.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using REDLib.Debugging;
using REDLib.Networking.Messages;

namespace REDLib.Networking
{
    /// <summary>Accepts connections and gives each a seed for the XOR key.</summary>
    public class Listener
    {
        /// <summary>
        /// Shared by every listener, so draws are locked, as Random is not thread-safe.
        /// </summary>
        private static readonly Random Seeds = new Random();
        private readonly TcpListener TcpListener;
        private volatile bool Stopped;

        public Listener(string ip, int port)
        {
            TcpListener = new TcpListener(IPAddress.Parse(ip), port);
            TcpListener.Start();
            Log.Info($"Listening on {ip}:{port}");
            new Thread(Accept) { IsBackground = true, Name = $"Listener {ip}:{port}" }.Start();
        }

        /// <summary>
        /// Reads the port actually bound, which differs from the one given when 0 let the system
        /// pick.
        /// </summary>
        public int Port => ((IPEndPoint)TcpListener.LocalEndpoint).Port;

        private void Accept()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = TcpListener.AcceptSocket();
                }
                catch (SocketException) when (!Stopped)
                {
                    continue; // one accept failed (a connection reset first, no free handle): listening goes on
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // Stopped or disposed: the accept thread ends.
                    return;
                }

                ushort seed;
                lock (Seeds)
                    seed = (ushort)Seeds.Next(XorKey.Length);

                var client = new Client(socket, seed);
                var message = new NetworkMessage(NETCOMMAND.NC_MISC_SEED_ACK);
                message.Write(seed);
                message.Send(client);
            }
        }

        public void Stop()
        {
            Stopped = true;
            TcpListener.Stop();
        }
    }
}
