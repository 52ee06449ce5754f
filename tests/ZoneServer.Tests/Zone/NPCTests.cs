/*
 * Tests for the zone's NPCs: the merchant's shop, gamble coin prices, gate questions, the storage
 * keeper, town portals and the sight of mobs and NPCs. They use a client that logs in as Shopper,
 * character number 50 in the database queries. A static handler collects the zone's game log
 * records, and Logged searches them. Each fact reseeds the database in the constructor and then
 * checks messages and saved rows. The town portal test answers through WorldManagerLinks' shared
 * request queue.
 */
using System;
using System.Collections.Concurrent;
using REDLib.GameObjects;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>The NPCs of the shipped data (handles in their load order): the merchant, the storage keeper and the gate
    /// in Rou, the gate back in RouVal01; Shopper (level 5, 100 cen, an empty bag) uses them.</summary>
    [Collection("zone clients")]
    public class NPCTests
    {
        /// <summary>
        /// Handle 6 is the same valley gate keeper LinkTests clicks in RouVal01.
        /// </summary>
        private const ushort Merchant = 1, StorageKeeper = 2, Gate = 3, ValleyGate = 6;
        private const ushort HPPotion = 3, RedGem = 7;

        /// <summary>
        /// Static and fed by the handler below, so records from every test in the run land here
        /// until Logged takes them.
        /// </summary>
        private static readonly BlockingCollection<NetworkMessage> GameLog = new BlockingCollection<NetworkMessage>();

        [MessageHandler(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_0)]
        internal static void NC_LOG_GAME_DATA_TYPE_0(NetworkMessage message) => GameLog.Add(message);

        public NPCTests() => ZoneFixture.Reseed();

        private static void Click(TestClient client, ushort npc) => client.Send(NETCOMMAND.NC_ACT_NPCCLICK_CMD, m => m.Write(npc));

        private static void Answer(TestClient client, byte reply) => client.Send(NETCOMMAND.NC_MENU_SERVERMENU_ACK, m => m.Write(reply));

        private static void Buy(TestClient client, ushort item, int lot) =>
            client.Send(NETCOMMAND.NC_ITEM_BUY_REQ, m => { m.Write(item); m.Write(lot); });

        private static void Sell(TestClient client, byte slot, int lot) =>
            client.Send(NETCOMMAND.NC_ITEM_SELL_REQ, m => { m.Write(slot); m.Write(lot); });

        /// <summary>
        /// The shop opens in two steps. Clicking the merchant brings an NPC menu whose first ushort
        /// is 1, and accepting it with 1 brings the shop table, which starts with the merchant's
        /// handle and 8. The returned client is open and logged in, and the caller owns and
        /// disposes it.
        /// </summary>
        private static TestClient OpenShop()
        {
            var shopper = new TestClient();
            shopper.Login("Shopper", 5);
            Click(shopper, Merchant);
            Assert.Equal(1, shopper.Expect(NETCOMMAND.NC_ACT_NPCMENUOPEN_REQ).ReadUInt16());
            shopper.Send(NETCOMMAND.NC_ACT_NPCMENUOPEN_ACK, m => m.Write((byte)1));
            var table = shopper.Expect(NETCOMMAND.NC_MENU_SHOPOPENTABLE_ITEM_CMD);
            Assert.Equal(Merchant, table.ReadUInt16());
            Assert.Equal(8, table.ReadUInt16());
            return shopper;
        }

        /// <summary>The next game log record of the type for Shopper.</summary>
        private static bool Logged(int type)
        {
            // Each record read is consumed, and records of other types or characters are dropped.
            // The type is read first, and only a match reads the character number. The method
            // returns false when no record arrives for 10 s.
            while (GameLog.TryTake(out var record, 10000))
                if (record.ReadInt32() == type && record.ReadInt32() == 50)
                    return true;
            return false;
        }

        /// <summary>
        /// Reads the new amount, a 64-bit value, from the next NC_CHAR_CENCHANGE_CMD.
        /// </summary>
        private static long Cen(TestClient client) => client.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadInt64();

        [Fact]
        public void ShopSellsBuysBackRefusesWhatCannotBePaidAndEndsWhenClosed()
        {
            using (var shopper = OpenShop())
            {
                Buy(shopper, HPPotion, 0);
                Buy(shopper, 999, 1); // no such item
                // Neither a lot of 0 nor an item the shop lacks gets an acknowledgement within 2
                // s.
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));

                Buy(shopper, HPPotion, 2); // 10 cen each
                // Two potions at 10 cen each: 100 − 20 = 80.
                Assert.Equal(80, Cen(shopper));
                shopper.Expect(NETCOMMAND.NC_ITEM_BUY_ACK);
                Assert.True(Logged(3)); // BUY_ITEM_FROM_NPC

                Sell(shopper, 0, 3); // more than there are
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_SELL_ACK, 2000));
                Sell(shopper, 0, 1); // 2 cen each; one stays
                // The seventh byte of the cell change is the count left in slot 0: 2 − 1 = 1.
                Assert.Equal(1, shopper.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD).ReadBytes(7)[6]);
                Assert.Equal(0, shopper.Expect(NETCOMMAND.NC_ITEM_SELL_ITEM_INSERT_CMD).ReadUInt16());
                Assert.Equal(82, Cen(shopper));
                shopper.Send(NETCOMMAND.NC_ITEM_REPURCHASE_REQ, m => m.Write((ushort)0));
                // The potion sold for 2 cen is bought back for 2: 82 − 2 = 80.
                Assert.Equal(80, Cen(shopper)); // bought back at the price it was sold for
                shopper.Expect(NETCOMMAND.NC_ITEM_REPURCHASE_ACK);

                Buy(shopper, RedGem, 1); // 200 cen
                // 200 cen is more than the 80 Shopper has, so nothing is bought.
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));

                shopper.Send(NETCOMMAND.NC_ACT_ENDOFTRADE_CMD);
                Buy(shopper, HPPotion, 1);
                // After the trade has ended, the shop no longer answers buy requests.
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));

                // The saved state must match what the client was told: 80 cen, and option type 20
                // values of Shopper's storage type 9 items summing to 2.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 50")) == 80 &&
                    Convert.ToInt32(ZoneFixture.Query("SELECT SUM(o.nOptionData) FROM tItem i JOIN tItemOptions o ON o.nItemKey = i.nItemKey " +
                        "WHERE i.nCharNo = 50 AND i.nStorageType = 9 AND o.nOptionType = 20")) == 2);
            }
        }

        [Fact]
        public void AnItemWithAGambleCoinPriceCostsItsCoinsBoughtAndBoughtBack()
        {
            ZoneFixture.Query("UPDATE tCharacter SET nMoney = 1000 WHERE nCharNo = 50");
            // Removing Shopper's coin rows first makes the one inserted row the whole balance: 12
            // coins.
            ZoneFixture.Query("DELETE FROM tGambleCoin WHERE nCharNo = 50");
            ZoneFixture.Query("INSERT INTO tGambleCoin (nCharNo, dDate, nCoin) VALUES (50, NOW(), 12)");
            using (var shopper = OpenShop())
            {
                Buy(shopper, RedGem, 1); // 200 cen and 5 coins
                Assert.Equal(800, Cen(shopper));
                shopper.Expect(NETCOMMAND.NC_ITEM_BUY_ACK);
                Sell(shopper, 0, 1);
                // Selling brings 50 cen: 800 + 50 = 850.
                Assert.Equal(850, Cen(shopper));
                shopper.Send(NETCOMMAND.NC_ITEM_REPURCHASE_REQ, m => m.Write((ushort)0)); // 50 cen and 5 coins
                Assert.Equal(800, Cen(shopper));
                shopper.Expect(NETCOMMAND.NC_ITEM_REPURCHASE_ACK);

                Buy(shopper, RedGem, 1); // 2 coins left
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));
                // Coins: 12 − 5 for the buy − 5 for the buy-back = 2, fewer than the 5 the second
                // buy needs.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT SUM(nCoin) FROM tGambleCoin WHERE nCharNo = 50")) == 2);
            }
        }

        [Fact]
        public void GateAsksAndTheYesMovesToTheFieldTheNoStaysAndOthersLevelsAreTold()
        {
            using (var other = new TestClient())
            using (var shopper = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                shopper.Login("Shopper", 5);
                // The handle Fighter sees for Shopper's login is the one its later logout notice
                // must carry.
                var handle = other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD).ReadUInt16();

                Click(shopper, Gate);
                Assert.Equal("Move to RoumenValley?", shopper.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ).ReadString(128));
                // Reply 0 is yes: Shopper is moved to RouVal01 (leading ushort 2) at 200 / 210,
                // and Fighter, left in Rou, sees it leave.
                Answer(shopper, 0);
                var link = shopper.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                Assert.Equal(new[] { 2, 200, 210 }, new[] { link.ReadUInt16(), link.ReadInt32(), link.ReadInt32() });
                Assert.Equal(handle, other.Expect(NETCOMMAND.NC_MAP_LOGOUT_CMD).ReadUInt16());

                shopper.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                Click(shopper, ValleyGate);
                shopper.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
                Answer(shopper, 1);
                // Reply 1 is no: no move comes within 2 s.
                Assert.Null(shopper.Next(NETCOMMAND.NC_MAP_LINKSAME_CMD, 2000));

                admin.Login("Admin", 1); // level 10; RouVal01 takes 1 to 9
                Click(admin, Gate);
                Assert.True(Noticed(admin, "Only levels 1 to 9 may enter."));
                // Admin is outside the gate's level range, so the zone sends a notice and no
                // question.
                Assert.Null(admin.Next(NETCOMMAND.NC_MENU_SERVERMENU_REQ, 1000));
            }
        }

        private static bool Noticed(TestClient client, string text)
        {
            // Notices are read until Next returns null. Ones with other text are skipped.
            for (NetworkMessage notice; (notice = client.Next(NETCOMMAND.NC_ACT_NOTICE_CMD)) != null;)
                if (notice.ReadString(notice.ReadByte()) == text)
                    return true;
            return false;
        }

        [Fact]
        public void StorageKeeperOpensTheAccountStorage()
        {
            using (var shopper = new TestClient())
            {
                shopper.Login("Shopper", 5);
                Click(shopper, StorageKeeper);
                // The storage keeper's menu carries 40 where the merchant's carries 1.
                Assert.Equal(40, shopper.Expect(NETCOMMAND.NC_ACT_NPCMENUOPEN_REQ).ReadUInt16());
                shopper.Send(NETCOMMAND.NC_ACT_NPCMENUOPEN_ACK, m => m.Write((byte)1));
                // Storage arrives as four messages, one per page from 0 to 3, each with a leading
                // 0 byte and the account's 500.
                for (int page = 0; page < 4; page++)
                {
                    var storage = shopper.Expect(NETCOMMAND.NC_MENU_OPENSTORAGE_CMD);
                    Assert.Equal(0, storage.ReadByte());
                    Assert.Equal(500ul, storage.ReadUInt64()); // the account's money
                    Assert.Equal(page, storage.ReadByte());
                }
            }
        }

        [Fact]
        public void TownPortalMovesThroughTheWorldManagerAndAnUnknownOneIsRefused()
        {
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Send(NETCOMMAND.NC_MAP_TOWNPORTAL_REQ, m => m.Write((byte)9));
                // Town portal 9 is unknown, so no acknowledgement comes within 2 s and no link
                // request is queued.
                Assert.Null(fighter.Next(NETCOMMAND.NC_MAP_TOWNPORTAL_ACK, 2000));

                fighter.Send(NETCOMMAND.NC_MAP_TOWNPORTAL_REQ, m => m.Write((byte)1));
                fighter.Expect(NETCOMMAND.NC_MAP_TOWNPORTAL_ACK);
                // The zone's request for portal 1 names Fighter, Rou and 520 / 520.
                Assert.True(WorldManagerLinks.Requests.TryTake(out var request, 10000));
                string name = request.ReadString(20), map = request.ReadString(12);
                Assert.Equal(new object[] { "Fighter", "Rou", 520, 520 }, new object[] { name, map, request.ReadInt32(), request.ReadInt32() });

                var answer = new NetworkMessage(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK);
                answer.Write((ushort)0);
                answer.Write(name, 20);
                answer.Write(map, 12);
                foreach (var value in new[] { 0, 520, 520, 0 }) // map handle, x, y, charges
                    answer.Write(value);
                answer.Write((byte)1);
                // The answer goes back on the connection the request arrived by. The link is then
                // completed as a move within the zone (leading ushort 1).
                answer.Send(request.Client);
                var link = fighter.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                Assert.Equal(new[] { 1, 520, 520 }, new[] { link.ReadUInt16(), link.ReadInt32(), link.ReadInt32() });
            }
        }

        [Fact]
        public void MobsAndNPCsComingIntoSightBringTheirLevelAndPlace()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                admin.Chat("&linkto RouVal01");
                admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                admin.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                admin.Expect(NETCOMMAND.NC_BRIEFINFO_MOB_CMD);

                admin.Send(NETCOMMAND.NC_ACT_STOP_REQ, m => { m.Write(1000u); m.Write(1000u); });
                // Stopping at 1000 / 1000 takes Admin out of the mobs' sight, and stopping at 250
                // / 250 brings them back with their levels.
                admin.Expect(NETCOMMAND.NC_BRIEFINFO_BRIEFINFODELETE_CMD); // the mobs went out of sight
                admin.Send(NETCOMMAND.NC_ACT_STOP_REQ, m => { m.Write(250u); m.Write(250u); });
                var level = admin.Expect(NETCOMMAND.NC_BRIEFINFO_LEVELCHANGE_CMD);
                level.ReadUInt16();
                Assert.Contains(level.ReadByte(), new byte[] { 1, 2, 5 }); // a slime, a honeying or the Kebing
                var seen = new System.Collections.Generic.List<int>();
                // Each NC_BRIEFINFO_IN_CMD carries a handle and then the object's type byte. The
                // types are gathered until none arrives for 2 s.
                for (NetworkMessage into; (into = admin.Next(NETCOMMAND.NC_BRIEFINFO_IN_CMD, 2000)) != null;)
                {
                    into.ReadUInt16();
                    seen.Add(into.ReadByte());
                }
                Assert.Contains((int)GameObjectType.NPC, seen);
            }
        }

        [Fact]
        public void MenusAnswerOnlyTheQuestionAskedAndTheNoOpensNothing()
        {
            using (var shopper = new TestClient())
            {
                shopper.Login("Shopper", 5);
                Answer(shopper, 0); // nothing was asked
                Click(shopper, Gate);
                shopper.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
                // An answer outside the question's replies closes the question, so the 0 that
                // follows moves nothing.
                Answer(shopper, 5); // no such reply: the question is closed
                Answer(shopper, 0);
                Assert.Null(shopper.Next(NETCOMMAND.NC_MAP_LINKSAME_CMD, 2000));

                Click(shopper, Merchant);
                shopper.Expect(NETCOMMAND.NC_ACT_NPCMENUOPEN_REQ);
                // Refusing the merchant's menu with 0 opens no shop, so the buy gets no
                // acknowledgement.
                shopper.Send(NETCOMMAND.NC_ACT_NPCMENUOPEN_ACK, m => m.Write((byte)0));
                Buy(shopper, HPPotion, 1);
                Assert.Null(shopper.Next(NETCOMMAND.NC_MENU_SHOPOPENTABLE_ITEM_CMD, 1000));
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 1000));

                Click(shopper, Gate);
                shopper.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
                Answer(shopper, 0);
                // A fresh question accepts reply 0 again and moves Shopper, which shows the
                // earlier refusals came from the closed question and not from the gate.
                shopper.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            }
        }
    }
}
