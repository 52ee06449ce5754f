/*
 * Runs a listener and a client of the networking library over loopback in one process. It checks
 * framing, the XOR cipher keyed by the seed, and dispatch to a handler found by its MessageHandler
 * attribute. Messages of NC_ACT_NOTICE_CMD end up in the static Received queue, which the tests
 * drain with a timeout. The second test writes raw bytes to the listener to build frames the
 * client would not send.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;

namespace ZoneServer.Tests.REDLib
{
    public class NetworkingTests
    {
        /// <summary>
        /// A BlockingCollection lets a test wait on TryTake until the handler adds a message or the
        /// time runs out.
        /// </summary>
        internal static readonly BlockingCollection<NetworkMessage> Received = new BlockingCollection<NetworkMessage>();

        // A command the zone server does not handle itself, for the test to receive
        [MessageHandler(NETCOMMAND.NC_ACT_NOTICE_CMD)]
        internal static void Receive(NetworkMessage message) => Received.Add(message);

        /// <summary>
        /// Polls the condition every 10 ms and checks it before the deadline, so a condition that
        /// turns true right at the end still passes; otherwise the assert fails with "timed out".
        /// BattleTests uses it to wait for database writes.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void PacketsAreFramedAndXoredFromTheSeedAndReachTheirHandler()
        {
            // the zone server's assembly, whose handlers the clients use
            Assert.NotNull(typeof(global::ZoneServer.Handlers.MiscHandlers).Assembly);
            // Port 0 lets the system pick a free port, which is read back from listener.Port.
            var listener = new Listener("127.0.0.1", 0);
            var client = new Client("127.0.0.1", listener.Port);

            // MiscHandlers.NC_MISC_SEED_ACK sets the key from the seed the listener sent
            WaitFor(() => client.IsConnected && client.EncryptionTable != null);

            // 400 bytes plus the 2-byte command and 20-byte name make a 422-byte body, too long
            // for a one-byte length. The other two bodies are 23 bytes.
            byte[] big = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
            string[] names = { "Name0", "Name1", "Name2 is cut to its field" };
            for (int n = 0; n < 3; n++)
            {
                var message = new NetworkMessage(NETCOMMAND.NC_ACT_NOTICE_CMD);
                // The third name has 25 characters and goes into a 20-byte field, so "Name2 is cut
                // to its " arrives, trailing space included.
                message.Write(names[n], 20);
                message.Write(n == 1 ? big : new byte[] { 9 });
                message.SendLocal(client);
            }

            for (int n = 0; n < 3; n++)
            {
                Assert.True(Received.TryTake(out var got, 5000));
                // The message is received on the listener's side of the connection, by a different
                // Client object from the one that sent it.
                Assert.NotSame(client, got.Client);
                Assert.Equal(names[n].Substring(0, Math.Min(20, names[n].Length)), got.ReadString(20));
                // Messages must arrive in the order they were sent, so n pairs each received
                // message with what was written for it.
                Assert.Equal(n == 1 ? big : new byte[] { 9 }, got.ReadBytes(got.RemainingBytes));
            }

            client.Disconnect();
            listener.Stop();
        }

        [Fact]
        public void APacketTooShortToHoldACommandIsSkipped()
        {
            var listener = new Listener("127.0.0.1", 0);
            using (var peer = new TcpClient("127.0.0.1", listener.Port))
            {
                var stream = peer.GetStream();
                // The test takes bytes 3 and 4 of the listener's first 5 bytes as the seed, low
                // byte first.
                var seedAck = new byte[5];
                for (int read = 0; read < seedAck.Length;)
                    read += stream.Read(seedAck, read, seedAck.Length - read);

                var notice = new NetworkMessage(NETCOMMAND.NC_ACT_NOTICE_CMD);
                notice.Write("after", 20);
                byte[] body = notice.GetBody();
                // lengths 0 (wide) and 1, then the notice; what follows each length is XORed from the seed on
                byte[] packets = new byte[] { 0, 0, 0, 1, 0x55, (byte)body.Length }.Concat(body).ToArray();
                // Only bodies are XORed. Index 4 is the lone byte of the one-byte packet, index 5
                // is the notice's length and is skipped, and from index 6 on is the notice. The
                // key position runs on from the seed across both bodies, so the receiver must
                // advance its key even over the packet it discards.
                for (int i = 4, k = seedAck[3] | (seedAck[4] << 8); i < packets.Length; i++)
                    if (i != 5)
                        packets[i] ^= XorKey.Table[k++ % XorKey.Length];
                stream.Write(packets, 0, packets.Length);

                Assert.True(Received.TryTake(out var got, 5000));
                // The notice arriving intact shows that the zero-length and one-byte packets were
                // dropped without breaking the framing or the key position.
                Assert.Equal("after", got.ReadString(20));
            }
            listener.Stop();
        }
    }
}
