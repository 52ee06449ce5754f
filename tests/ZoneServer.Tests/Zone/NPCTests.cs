using System;
using System.Collections.Concurrent;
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
        private const ushort Merchant = 1, StorageKeeper = 2, Gate = 3, ValleyGate = 4;
        private const ushort HPPotion = 3, RedGem = 7;

        private static readonly BlockingCollection<NetworkMessage> GameLog = new BlockingCollection<NetworkMessage>();
        private static readonly BlockingCollection<NetworkMessage> LinkRequests = new BlockingCollection<NetworkMessage>();

        [MessageHandler(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_0)]
        internal static void NC_LOG_GAME_DATA_TYPE_0(NetworkMessage message) => GameLog.Add(message);

        [MessageHandler(NETCOMMAND.NC_LOCAL_MAP_LINK_REQ)]
        internal static void NC_LOCAL_MAP_LINK_REQ(NetworkMessage message) => LinkRequests.Add(message);

        public NPCTests() => ZoneFixture.Reseed();

        private static void Click(TestClient client, ushort npc) => client.Send(NETCOMMAND.NC_ACT_NPCCLICK_CMD, m => m.Write(npc));

        private static void Answer(TestClient client, byte reply) => client.Send(NETCOMMAND.NC_MENU_SERVERMENU_ACK, m => m.Write(reply));

        private static void Buy(TestClient client, ushort item, int lot) =>
            client.Send(NETCOMMAND.NC_ITEM_BUY_REQ, m => { m.Write(item); m.Write(lot); });

        private static void Sell(TestClient client, byte slot, int lot) =>
            client.Send(NETCOMMAND.NC_ITEM_SELL_REQ, m => { m.Write(slot); m.Write(lot); });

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
            while (GameLog.TryTake(out var record, 10000))
                if (record.ReadInt32() == type && record.ReadInt32() == 50)
                    return true;
            return false;
        }

        private static long Cen(TestClient client) => client.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadInt64();

        [Fact]
        public void ShopSellsBuysBackRefusesWhatCannotBePaidAndEndsWhenClosed()
        {
            using (var shopper = OpenShop())
            {
                Buy(shopper, HPPotion, 2);
                Assert.Equal(80, Cen(shopper));
                shopper.Expect(NETCOMMAND.NC_ITEM_BUY_ACK);
                Assert.True(Logged(3)); // BUY_ITEM_FROM_NPC

                Sell(shopper, 0, 1);
                Assert.Equal(0, shopper.Expect(NETCOMMAND.NC_ITEM_SELL_ITEM_INSERT_CMD).ReadUInt16());
                Assert.Equal(82, Cen(shopper));
                shopper.Send(NETCOMMAND.NC_ITEM_REPURCHASE_REQ, m => m.Write((ushort)0));
                Assert.Equal(80, Cen(shopper));
                shopper.Expect(NETCOMMAND.NC_ITEM_REPURCHASE_ACK);

                Buy(shopper, RedGem, 1); // 200 cen
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));

                shopper.Send(NETCOMMAND.NC_ACT_ENDOFTRADE_CMD);
                Buy(shopper, HPPotion, 1);
                Assert.Null(shopper.Next(NETCOMMAND.NC_ITEM_BUY_ACK, 2000));

                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 50")) == 80 &&
                    Convert.ToInt32(ZoneFixture.Query("SELECT SUM(o.nOptionData) FROM tItem i JOIN tItemOptions o ON o.nItemKey = i.nItemKey " +
                        "WHERE i.nCharNo = 50 AND i.nStorageType = 9 AND o.nOptionType = 20")) == 2);
            }
        }
    }
}
