/*
 * Starts the zone as its own process and checks its life cycle. It reads the registration request
 * the zone sends, the seed a game client gets on connecting, and the printed signs that both
 * script kinds ran, then checks that the zone exits when its registration is refused. The "zone
 * start" collection keeps this test apart from the client tests.
 */
using System.Net.Sockets;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    [Collection("zone start")]
    public class StartTests
    {
        [Fact]
        public void ZoneRegistersWithTheWorldManagerServesClientsAndStopsWhenRefused()
        {
            using (var zone = new ZoneProcess())
            {
                // data loaded, guild loaded, both servers connected: the zone asks to register
                var request = zone.Expect();
                Assert.Equal(0, request.ReadByte());
                Assert.Equal("127.0.0.1", request.ReadString(16));
                Assert.Equal(9110, request.ReadInt32());

                // a game client gets its seed
                using (var client = new TcpClient("127.0.0.1", 9110))
                {
                    var stream = client.GetStream();
                    // The seed packet is 5 bytes: the length 4, the command as two little-endian
                    // bytes, and the seed, also two little-endian bytes, which must index XorKey.
                    var seed = new byte[5];
                    for (int read = 0; read < 5;)
                        read += stream.Read(seed, read, 5 - read);
                    Assert.Equal(4, seed[0]);
                    Assert.Equal((ushort)NETCOMMAND.NC_MISC_SEED_ACK, seed[1] | (seed[2] << 8));
                    Assert.True((seed[3] | (seed[4] << 8)) < XorKey.Length);
                }

                // the maps' Lua and C# scripts run
                NetworkingTests.WaitFor(() => zone.Printed.Contains("Lua script runs") && zone.Printed.Contains("C# script runs"), 30000);

                // a refused registration stops the server
                var refuse = new NetworkMessage(NETCOMMAND.NC_LOCAL_REGISTERZONE_ACK);
                refuse.Write(false);
                refuse.Send(request.Client);
                // Printed is the failure message, so a zone that does not exit within 30 seconds
                // shows its output.
                Assert.True(zone.Process.WaitForExit(30000), zone.Printed);
            }
        }
    }
}
