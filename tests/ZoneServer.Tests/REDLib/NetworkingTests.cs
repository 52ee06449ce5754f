using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;

namespace ZoneServer.Tests.REDLib
{
    public class NetworkingTests
    {
        internal static readonly BlockingCollection<NetworkMessage> Received = new BlockingCollection<NetworkMessage>();

        // A command the zone server does not handle itself, for the test to receive
        [MessageHandler(NETCOMMAND.NC_ACT_NOTICE_CMD)]
        internal static void Receive(NetworkMessage message) => Received.Add(message);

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
            var listener = new Listener("127.0.0.1", 0);
            var client = new Client("127.0.0.1", listener.Port);

            // MiscHandlers.NC_MISC_SEED_ACK sets the key from the seed the listener sent
            WaitFor(() => client.IsConnected && client.EncryptionTable != null);

            byte[] big = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
            for (int n = 0; n < 3; n++)
            {
                var message = new NetworkMessage(NETCOMMAND.NC_ACT_NOTICE_CMD);
                message.Write("Name" + n, 20);
                message.Write(n == 1 ? big : new byte[] { 9 });
                message.SendLocal(client);
            }

            for (int n = 0; n < 3; n++)
            {
                Assert.True(Received.TryTake(out var got, 5000));
                Assert.NotSame(client, got.Client);
                Assert.Equal("Name" + n, got.ReadString(20));
                Assert.Equal(n == 1 ? big : new byte[] { 9 }, got.ReadBytes(got.RemainingBytes));
            }

            client.Disconnect();
            listener.Stop();
        }
    }
}
