using System;
using System.Collections.Concurrent;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>The world manager's side of links: its connection to the zone, the link requests the zone sends it, and its answers.</summary>
    internal static class WorldManagerLinks
    {
        /// <summary>
        /// Volatile so that the loop in Send, which polls this field, sees the write made by the
        /// handler.
        /// </summary>
        private static volatile Client Connection;
        internal static readonly BlockingCollection<NetworkMessage> Requests = new BlockingCollection<NetworkMessage>();

        /// <summary>
        /// Each NC_LOCAL_ENDLINK_REQ replaces the connection, so Send always writes to the
        /// connection that sent the latest one.
        /// </summary>
        [MessageHandler(NETCOMMAND.NC_LOCAL_ENDLINK_REQ)]
        internal static void NC_LOCAL_ENDLINK_REQ(NetworkMessage message) => Connection = message.Client;

        /// <summary>
        /// Requests are queued in arrival order and taken one at a time by Request or directly from
        /// Requests.
        /// </summary>
        [MessageHandler(NETCOMMAND.NC_LOCAL_MAP_LINK_REQ)]
        internal static void NC_LOCAL_MAP_LINK_REQ(NetworkMessage message) => Requests.Add(message);

        /// <summary>Waits until the zone has handled what was sent before on this connection (a client's message, on its own
        /// connection, may be handled first): the online character of the client is told, in turn, that no money was taken.</summary>
        internal static void Handled(TestClient online, string name)
        {
            // The name is written in a 20-byte field and the amount as a 64-bit zero. The online
            // character's NC_CHAR_CENCHANGE_CMD arrives only after this message has been handled.
            Send(NETCOMMAND.NC_LOCAL_CHAR_SUB_MONEY_CMD, m => { m.Write(name, 20); m.Write(0L); });
            online.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD);
        }

        /// <summary>
        /// Waits up to 10 000 ms. It throws with a named reason instead of returning null, so a
        /// missing request fails the test where it happens.
        /// </summary>
        internal static NetworkMessage Request() =>
            Requests.TryTake(out var request, 10000) ? request : throw new TimeoutException("no NC_LOCAL_MAP_LINK_REQ");

        internal static void Send(NETCOMMAND command, Action<NetworkMessage> write)
        {
            // Nothing can be sent until the zone has identified its connection with
            // NC_LOCAL_ENDLINK_REQ.
            NetworkingTests.WaitFor(() => Connection != null, 10000);
            var message = new NetworkMessage(command);
            write(message);
            message.Send(Connection);
        }

        /// <summary>
        /// Layout: result as a ushort, name in 20 bytes, map in 12, four ints and a byte. The ints
        /// are in the same order the town portal test labels: map handle 0, x and y 1000, charges
        /// 0. A result of 0 lets the link go ahead; a non-zero result comes back to the client as
        /// the NC_MAP_LINK_FAIL_CMD code.
        /// </summary>
        internal static void LinkAck(ushort result, string name, string map) => Send(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK, m =>
        {
            m.Write(result);
            m.Write(name, 20);
            m.Write(map, 12);
            m.Write(0);
            m.Write(1000);
            m.Write(1000);
            m.Write(0);
            m.Write((byte)1);
        });
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never share the
    /// zone or the static queues with a test running at the same time.
    /// </summary>
    [Collection("zone clients")]
    public class LinkTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so the database is reseeded before every
        /// test.
        /// </summary>
        public LinkTests() => ZoneFixture.Reseed();

        /// <summary>The client walks into a link area: NC_MAP_LINK_CMD with the map, the instance handle and the place it leads to.</summary>
        private static void Link(TestClient client, string name, string map, int handle, int x, int y)
        {
            // Layout: name in 20 bytes, map in 12, instance handle, x, y, then a byte.
            client.Send(NETCOMMAND.NC_MAP_LINK_CMD, m => { m.Write(name, 20); m.Write(map, 12); m.Write(handle); m.Write(x); m.Write(y); m.Write((byte)1); });
        }

        /// <summary>
        /// Sending NC_MAP_LOGINCOMPLETE_CMD finishes the arrival on the new map. The
        /// NC_MAP_LINKSAME_CMD is returned unread, so the caller reads its leading ushort and the
        /// two int coordinates.
        /// </summary>
        private static NetworkMessage LinkSame(TestClient client, string name, string map, int handle, int x, int y)
        {
            Link(client, name, map, handle, x, y);
            var same = client.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            client.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
            return same;
        }

        /// <summary>
        /// Notices carry a one-byte length followed by that many characters of text.
        /// </summary>
        private static string Notice(NetworkMessage notice) => notice.ReadString(notice.ReadByte());

        [Fact]
        public void WalkingIntoALinkAreaOrLinktoMovesTheCharacterAndOthersSeeItGo()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                admin.Login("Admin", 1);
                other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);

                // The leading ushort is 2 for RouVal01. The &linkto Rou below gets 1.
                var same = LinkSame(admin, "Admin", "RouVal01", 0, 210, 220);
                Assert.Equal(new[] { 2, 210, 220 }, new[] { same.ReadUInt16(), same.ReadInt32(), same.ReadInt32() });
                // Fighter stays in Rou, so Admin's departure reaches it as a logout, and Admin's
                // return at the &linkto below reaches it as a login.
                other.Expect(NETCOMMAND.NC_MAP_LOGOUT_CMD);
                admin.Expect(NETCOMMAND.NC_BRIEFINFO_MOB_CMD);

                admin.Chat("&linkto Rou");
                Assert.Equal(1, admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD).ReadUInt16());
                admin.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);
                admin.Chat("&linkto Nowhere");
                Assert.Equal("Regen position error.", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
            }
        }

        [Fact]
        public void ALinkToAMapOfAnotherZoneGoesThroughTheWorldManager()
        {
            // zone 1, which holds Eld, goes when the test ends: the zone forgets it once the connection is cut
            using (var zone1 = new OtherZone())
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                admin.Chat("&linkto Eld");
                // Eld is not a map of this zone, so the link becomes a request to the world
                // manager instead of an NC_MAP_LINKSAME_CMD.
                var request = WorldManagerLinks.Request();
                Assert.Equal("Admin", request.ReadString(20));
                Assert.Equal("Eld", request.ReadString(12));

                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_REGISTEROTHERZONE_CMD, m => { m.Write((byte)1); m.Write("127.0.0.1", 16); m.Write(9113); });
                zone1.Expect("accepted");
                WorldManagerLinks.LinkAck(0, "Admin", "Eld");
                var other = admin.Expect(NETCOMMAND.NC_MAP_LINKOTHER_CMD);
                other.ReadUInt16();
                Assert.Equal("Eld", other.ReadString(12));
                // After NC_MAP_LINKOTHER_CMD the client's connection to this zone is closed, which
                // the test waits up to 10 s for.
                NetworkingTests.WaitFor(() => admin.Closed, 10000);
            }
        }

        [Fact]
        public void LinksToUnknownMapsOrThatTheWorldManagerRefusesFailAndLeaveTheCharacterWhereItIs()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                Link(admin, "Admin", "Nowhere", 0, 10, 10);
                // A map the zone does not know fails at once with code 1, without asking the world
                // manager.
                Assert.Equal(1, admin.Expect(NETCOMMAND.NC_MAP_LINK_FAIL_CMD).ReadUInt16());

                Link(admin, "Admin", "Eld", 0, 1000, 1000);
                // The request must be taken out of the shared queue even though it is not checked,
                // or it would still be waiting for a later test.
                WorldManagerLinks.Request();
                WorldManagerLinks.LinkAck(3, "Admin", "Eld");
                Assert.Equal(3, admin.Expect(NETCOMMAND.NC_MAP_LINK_FAIL_CMD).ReadUInt16());

                admin.Chat("&coord");
                // Neither failed link moved Admin: it is still reported in Rou at 500 / 500.
                Assert.StartsWith("Position: Rou / 500 / 500", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
            }
        }

        [Fact]
        public void OnlyThoseLinkedWithAnInstancesHandleEnterItAndLeavingItKicksToTheRegenCity()
        {
            using (var fighter = new TestClient())
            using (var archer = new TestClient())
            using (var admin = new TestClient())
            {
                fighter.Login("Fighter", 2);
                archer.Login("Archer", 3);
                admin.Login("Admin", 1);

                // RouDn01's leading ushort is 51. Fighter and Archer both use instance handle 5,
                // so they share one copy of the map.
                Assert.Equal(51, LinkSame(fighter, "Fighter", "RouDn01", 5, 300, 300).ReadUInt16());
                fighter.Expect(NETCOMMAND.NC_MAP_FIELD_ATTRIBUTE_CMD); // in the instance before Archer comes
                LinkSame(archer, "Archer", "RouDn01", 5, 310, 300);
                var seen = fighter.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);
                seen.ReadUInt16();
                Assert.Equal("Archer", seen.ReadString(20));
                LinkSame(admin, "Admin", "RouDn01", 6, 310, 300);
                // Admin entered the same map with handle 6, a different instance, so no character
                // brief info reaches it within 2 s.
                Assert.Null(admin.Next(NETCOMMAND.NC_BRIEFINFO_CHARACTER_CMD, 2000));

                // Waits until Fighter's saved login zone is RouDn01, so the later change to Rou
                // can only come from the logout below.
                NetworkingTests.WaitFor(() => (string)ZoneFixture.Query("SELECT sLoginZone FROM tCharacter WHERE sID = 'Fighter'") == "RouDn01");
                fighter.Send(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD, m => m.Write((byte)0));
                // A normal logout from inside the instance moves Fighter to Rou (leading ushort 1)
                // and saves Rou as its login zone.
                Assert.Equal(1, fighter.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD).ReadUInt16());
                NetworkingTests.WaitFor(() => (string)ZoneFixture.Query("SELECT sLoginZone FROM tCharacter WHERE sID = 'Fighter'") == "Rou");
            }
        }

        [Fact]
        public void TheWorldManagersInstanceLinkTakesAnArrivingCharacterIntoThatInstance()
        {
            using (var fighter = new TestClient())
            using (var archer = new TestClient())
            {
                fighter.Login("Fighter", 2);
                LinkSame(fighter, "Fighter", "RouDn01", 7, 300, 300);
                // Archer's saved login zone must be RouDn01 for its next login to land on the map
                // the instance link names.
                ZoneFixture.Query("UPDATE tCharacter SET sLoginZone = 'RouDn01' WHERE sID = 'Archer'");
                // Fields: name in 20 bytes, instance handle 7 (Fighter's instance), then a byte.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_MAP_LINKINSTANCE_CMD, m => { m.Write("Archer", 20); m.Write(7); m.Write((byte)1); });
                // Archer logs in on its own connection, so the instance link must be handled
                // first, or Archer could arrive before the zone knows of it.
                WorldManagerLinks.Handled(fighter, "Fighter");

                archer.Login("Archer", 3);
                var seen = archer.Expect(NETCOMMAND.NC_BRIEFINFO_CHARACTER_CMD);
                // Three bytes precede the character name in NC_BRIEFINFO_CHARACTER_CMD.
                seen.ReadBytes(3);
                Assert.Equal("Fighter", seen.ReadString(20));
            }
        }

        [Fact]
        public void DoorsTheAdminAndTheMapScriptsBuildAreSeenAndADoorComingIntoSightAppears()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                var town = other.Expect(NETCOMMAND.NC_BRIEFINFO_DOOR_CMD);
                town.ReadBytes(3);
                // The town door seen at login carries 50 after three leading bytes.
                Assert.Equal(50, town.ReadUInt16());

                admin.Login("Admin", 1);
                admin.Chat("&doorbuild Nothing 0 100");
                // An unknown door name builds nothing: Fighter gets no NC_BRIEFINFO_BUILDDOOR_CMD
                // within 2 s.
                Assert.Null(other.Next(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD, 2000));
                admin.Chat("&doorbuild Door 0 100");
                var built = other.Expect(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD);
                built.ReadUInt16();
                // The door is built at Admin's place, 500 / 500, with the same 50 the town door
                // carries.
                Assert.Equal(new[] { 50, 500, 500 }, new[] { built.ReadUInt16(), built.ReadInt32(), built.ReadInt32() });

                LinkSame(other, "Fighter", "RouVal01", 0, 200, 200);
                var valley = other.Expect(NETCOMMAND.NC_BRIEFINFO_DOOR_CMD);
                valley.ReadBytes(5);
                // In RouVal01 the door brief info, after five bytes, carries 240.
                Assert.Equal(240, valley.ReadInt32());

                LinkSame(admin, "Admin", "Rou", 0, 40, 500);
                // Admin is moved to 40 / 500, out of the door's sight, then runs to 120 / 500.
                // This brings the door at x 560 into sight and produces
                // NC_BRIEFINFO_BUILDDOOR_CMD.
                admin.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(40u); m.Write(500u); m.Write(120u); m.Write(500u); });
                var appeared = admin.Expect(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD);
                appeared.ReadBytes(4);
                Assert.Equal(560, appeared.ReadInt32());
            }
        }

        [Fact]
        public void TheMountItemMountsAndDismountsAndAPartyMemberRidesTheTwoSeatMover()
        {
            using (var fighter = new TestClient())
            using (var rider = new TestClient())
            {
                fighter.Login("Fighter", 2);
                rider.Login("Rider", 70);
                // The party is built through the world manager connection, as the zone would
                // receive it. Fighter's NC_PARTY_MEMBERINFORM_CMD confirms the join before the
                // mount is used.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_CREATE_CMD, m => { m.Write("Rider", 20); m.Write((byte)5); m.Write((byte)1); });
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_JOIN_CMD, m => { m.Write("Rider", 20); m.Write("Fighter", 20); m.Write((byte)5); m.Write((byte)1); });
                fighter.Expect(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD);

                // Using the item given by the bytes 0 and 9 mounts Rider, whose move speed becomes
                // 172. The same use at the second send dismounts Rider.
                rider.Send(NETCOMMAND.NC_ITEM_USE_REQ, m => { m.Write((byte)0); m.Write((byte)9); });
                rider.Expect(NETCOMMAND.NC_MOVER_RIDE_ON_CMD);
                var speed = rider.Expect(NETCOMMAND.NC_ACT_MOVESPEED_CMD);
                speed.ReadUInt16();
                Assert.Equal(172, speed.ReadUInt16());
                var mounted = fighter.Expect(NETCOMMAND.NC_MOVER_SOMEONE_RIDE_ON_CMD);
                mounted.ReadUInt16();
                // The second ushort of NC_MOVER_SOMEONE_RIDE_ON_CMD is the mover's handle, which
                // Fighter sends in its ride request.
                ushort mover = mounted.ReadUInt16();

                fighter.Send(NETCOMMAND.NC_MOVER_RIDE_ON_REQ, m => { m.Write(mover); m.Write((byte)1); });
                var seat = fighter.Expect(NETCOMMAND.NC_MOVER_RIDE_ON_CMD);
                seat.ReadBytes(5);
                // The boolean after the first five bytes is true for Fighter taking the seat of
                // the two-seat mover.
                Assert.True(seat.ReadBoolean());
                fighter.Send(NETCOMMAND.NC_MOVER_RIDE_OFF_REQ);
                fighter.Expect(NETCOMMAND.NC_MOVER_RIDE_OFF_CMD);

                rider.Send(NETCOMMAND.NC_ITEM_USE_REQ, m => { m.Write((byte)0); m.Write((byte)9); });
                rider.Expect(NETCOMMAND.NC_MOVER_RIDE_OFF_CMD);
                fighter.Expect(NETCOMMAND.NC_ACT_SOMEONERIDE_OFF_CMD);

                // the party ends with Fighter's leave, before the next test's logins
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, m => m.Write("Fighter", 20));
                // Makes sure the leave has been handled before the test ends.
                WorldManagerLinks.Handled(fighter, "Fighter");
            }
        }

        [Fact]
        public void TheWorldManagersLinkingMountAndALinkWithinTheZoneKeepTheCharacterMounted()
        {
            using (var fighter = new TestClient())
            using (var rider = new TestClient())
            using (var archer = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD); // on its map: the world manager's messages reach it
                // Marks Rider as arriving mounted, which takes effect at Rider's login below.
                // Handled makes sure this is done before that login.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_LINKING_MOUNT_CMD, m => { m.Write("Rider", 20); m.Write((byte)0); });
                WorldManagerLinks.Handled(fighter, "Fighter");
                rider.Login("Rider", 70);
                rider.Expect(NETCOMMAND.NC_MOVER_RIDE_ON_CMD);
                fighter.Expect(NETCOMMAND.NC_MOVER_SOMEONE_RIDE_ON_CMD);

                LinkSame(rider, "Rider", "RouVal01", 0, 200, 200);
                // Rider is still mounted after a link within the zone: the arrival sends
                // NC_MOVER_RIDE_ON_CMD again.
                rider.Expect(NETCOMMAND.NC_MOVER_RIDE_ON_CMD);

                // a linked mount's cell that holds no mount leaves the rest of the login: the character is online
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_LINKING_MOUNT_CMD, m => { m.Write("Archer", 20); m.Write((byte)0); });
                WorldManagerLinks.Handled(fighter, "Fighter");
                archer.Login("Archer", 3);
                // Archer's reply to Handled shows its login went through although its linked mount
                // cell held no mount.
                WorldManagerLinks.Handled(archer, "Archer");
            }
        }

        [Fact]
        public void ASecondInstanceOfAFieldLeavesTheFirstItsNPCs()
        {
            using (var fighter = new TestClient())
            using (var archer = new TestClient())
            {
                fighter.Login("Fighter", 2);
                archer.Login("Archer", 3);
                LinkSame(fighter, "Fighter", "RouVal01", 0, 180, 205);
                // Archer enters the same field with handle 9, which makes a second instance beside
                // Fighter's handle 0.
                LinkSame(archer, "Archer", "RouVal01", 9, 180, 205);
                fighter.Send(NETCOMMAND.NC_ACT_NPCCLICK_CMD, m => m.Write((ushort)6)); // the valley's gate keeper
                // The menu request shows the gate keeper is still in Fighter's instance after the
                // second instance was made.
                fighter.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
            }
        }
    }
}
