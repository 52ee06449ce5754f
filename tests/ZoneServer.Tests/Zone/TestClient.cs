/*
 * Speaks the game protocol to the zone on the local port 9110 for the tests. A background thread
 * reads every packet, answers heartbeats, notes login and map arrival, and queues everything by
 * command. Expect and Next take from that queue and drop whatever does not match. The constructor
 * must first receive the seed, which sets where Send starts in the XOR table, while Login and
 * Dispose wait on the flags the reader sets.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using REDLib.IO;
using REDLib.Networking;
using REDLib.Networking.Messages;

namespace ZoneServer.Tests.Zone
{
    /// <summary>A game client for the tests: the seed, XORed sends, and the packets the zone sends, by command.</summary>
    internal sealed class TestClient : IDisposable
    {
        /// <summary>
        /// The TcpClient constructor connects at once, so the zone must already be listening.
        /// </summary>
        private readonly TcpClient Tcp = new TcpClient("127.0.0.1", 9110);
        private readonly BlockingCollection<NetworkMessage> Received = new BlockingCollection<NetworkMessage>();
        /// <summary>
        /// This is -1 until the seed arrives; afterwards each sent byte advances it, wrapping at
        /// XorKey.Length.
        /// </summary>
        private int Index = -1;

        /// <summary>Whether the client answers the zone's heartbeats.</summary>
        internal bool AnswersHeartbeats = true;

        /// <summary>
        /// Set by the reader when the stream ends or fails; it is volatile because the test thread
        /// reads it.
        /// </summary>
        internal volatile bool Closed;

        /// <summary>Whether the zone logged a character in on this client (NC_MAP_LOGIN_ACK), and put it on its map (the
        /// NC_BAT_LPCHANGE_CMD that ends a map login).</summary>
        private volatile bool LoggedIn, OnMap;

        internal TestClient()
        {
            // The reader must run before the wait for the seed, since only the reader fills
            // Received.
            new Thread(Read) { IsBackground = true }.Start();
            var seed = Expect(NETCOMMAND.NC_MISC_SEED_ACK);
            // The seed can exceed the table's size, so it is taken modulo its length.
            Index = seed.ReadUInt16() % XorKey.Length;
        }

        private void Read()
        {
            var stream = Tcp.GetStream();
            try
            {
                while (true)
                {
                    int length = stream.ReadByte();
                    if (length < 0)
                        break;
                    // A length byte of 0 means a two-byte little-endian length follows, for bodies
                    // of 256 bytes or more; for example, 0, 0x2C, 0x01 is 300.
                    if (length == 0)
                        length = stream.ReadByte() | (stream.ReadByte() << 8);
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                        read += Math.Max(1, stream.Read(body, read, length - read));
                    // The body's first two bytes are the command, little-endian, and the payload
                    // is the rest; received bytes are not XORed.
                    var payload = new byte[length - 2];
                    Buffer.BlockCopy(body, 2, payload, 0, payload.Length);
                    var command = (NETCOMMAND)(body[0] | (body[1] << 8));
                    // Heartbeats are answered here on the reader thread, which is why Send takes a
                    // lock.
                    if (command == NETCOMMAND.NC_MISC_HEARTBEAT_REQ && AnswersHeartbeats)
                        Send(NETCOMMAND.NC_MISC_HEARTBEAT_ACK);
                    LoggedIn |= command == NETCOMMAND.NC_MAP_LOGIN_ACK;
                    OnMap |= command == NETCOMMAND.NC_BAT_LPCHANGE_CMD;
                    Received.Add(new NetworkMessage(null, command, payload));
                }
            }
            catch (IOException)
            {
            }
            Closed = true;
        }

        internal void Send(NETCOMMAND command, Action<NetworkMessage> write = null)
        {
            var message = new NetworkMessage(command);
            write?.Invoke(message);
            byte[] body = message.GetBody();
            // The lock keeps the reader's heartbeat answers and the test thread's sends from
            // interleaving their XOR steps or their bytes.
            lock (Tcp)
            {
                for (int i = 0; i < body.Length; i++)
                {
                    // Each byte is XORed with the table entry at Index, which then moves on by
                    // one, so the two sides stay in step only while every byte goes out in order.
                    body[i] ^= XorKey.Table[Index];
                    Index = (Index + 1) % XorKey.Length;
                }
                var stream = Tcp.GetStream();
                // The length prefix mirrors the reader's: one byte below 256, otherwise 0 followed
                // by two little-endian bytes.
                if (body.Length < 256)
                    stream.WriteByte((byte)body.Length);
                else
                    stream.Write(new byte[] { 0, (byte)body.Length, (byte)(body.Length >> 8) }, 0, 3);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>The next packet of the command, passing over the others; null if none comes in time.</summary>
        internal NetworkMessage Next(NETCOMMAND command, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // The wait shrinks to what remains of the deadline, and any non-matching packet taken
            // here is lost to later calls.
            while (Received.TryTake(out var message, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (message.Command == command)
                    return message;
            return null;
        }

        internal NetworkMessage Expect(NETCOMMAND command, int milliseconds = 10000) =>
            Next(command, milliseconds) ?? throw new TimeoutException("no " + command);

        internal void SendLogin(string name, ushort handle, Func<int, string> checksum = null)
        {
            Send(NETCOMMAND.NC_MAP_LOGIN_REQ, m =>
            {
                m.Write(handle);
                m.Write(name, 20);
                // Fifty 32-byte checksums are sent, one per data file index; the checksum argument
                // lets a test replace any of them.
                for (int i = 0; i < 50; i++)
                    m.Write(checksum?.Invoke(i) ?? CheckSum(i), 32);
            });
        }

        /// <summary>Logs in and puts the character on its map, where the next login is seen arriving.</summary>
        internal void Login(string name, ushort handle)
        {
            // Cleared first so that an earlier map arrival does not end the wait.
            OnMap = false;
            SendLogin(name, handle);
            Expect(NETCOMMAND.NC_MAP_LOGIN_ACK);
            Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
            REDLib.NetworkingTests.WaitFor(() => OnMap, 10000);
        }

        internal static string CheckSum(int index)
        {
            // The file name is the enum name without its SHN_ prefix; a missing file gives an
            // empty checksum.
            string file = Path.Combine(ZoneProcess.RepositoryRoot, "data", ((SHN_DATA_FILE_INDEX)index).ToString().Replace("SHN_", "") + ".shn");
            return File.Exists(file) ? SHNFileCheckSum.GetCheckSum(file) : "";
        }

        internal void Chat(string text)
        {
            Send(NETCOMMAND.NC_ACT_CHAT_REQ, m => { m.Write((byte)0); m.Write((byte)text.Length); m.Write(text, text.Length); });
        }

        public void Dispose()
        {
            if (!Closed)
                Send(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD, m => m.Write((byte)0));
            // the zone saves the character before it cuts the client: the next test's seed comes after that
            for (int i = 0; i < 400 && !Closed && LoggedIn; i++)
                Thread.Sleep(50);
            bool loggedOut = Closed || !LoggedIn;
            Tcp.Close();
            // The throw comes after Close, so the socket is freed even when the zone kept the
            // character in.
            if (!loggedOut)
                throw new TimeoutException("the zone did not log the character out");
        }
    }
}
