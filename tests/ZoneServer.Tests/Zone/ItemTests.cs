/*
 * Exercises inventory handling from a logged-in client: moving, swapping, merging and splitting
 * stacks, arranging the bag, dropping and picking up, equipping, potions and soul stones,
 * admin-made items, the account storage with money, the reward and charged lists, and expiring
 * items. Each test reseeds the database and empties the shared game-log queue in its constructor.
 * It then checks the cell changes the client receives and polls the item tables until the saved
 * state matches. Reloc and Split build request bodies, CellChange reads one change into a (cell,
 * id, lot) tuple, Bagged renders a character's bag as one sorted string, and GameLog waits for a
 * log of a given type.
 */
using System;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>The item jobs through the running program. The seed: Admin wears a sword (cell 12 of box 8) and armour
    /// (cell 8) and carries 10 HP potions, 5 SP potions and 3 HP stones in cells 0-2 of the bag (box 9, state 36).</summary>
    [Collection("zone clients")]
    public class ItemTests
    {
        /// <summary>
        /// The state byte keeps the box number above two low bits: 9 &lt;&lt; 2 = 36 for the bag
        /// and 6 &lt;&lt; 2 = 24 for the storage.
        /// </summary>
        private const byte Bag = 9 << 2, Storage = 6 << 2;

        public ItemTests()
        {
            ZoneFixture.Reseed();
            // The loop ends at the first failed take, leaving GameLog to see only logs written
            // during this test.
            while (ZoneProcess.GameLogs.TryTake(out _)) { } // what other tests' characters did
        }

        /// <summary>
        /// Four bytes: source cell and state, then target cell and state.
        /// </summary>
        private static void Reloc(TestClient client, byte fromCell, byte fromState, byte toCell, byte toState) =>
            client.Send(NETCOMMAND.NC_ITEM_RELOC_REQ, m => { m.Write(fromCell); m.Write(fromState); m.Write(toCell); m.Write(toState); });

        /// <summary>
        /// Both state bytes are Bag, so a split stays inside the bag; the lot to move follows as an
        /// Int32.
        /// </summary>
        private static void Split(TestClient client, byte fromCell, byte toCell, int lot) =>
            client.Send(NETCOMMAND.NC_ITEM_SPLIT_REQ, m => { m.Write(fromCell); m.Write(Bag); m.Write(toCell); m.Write(Bag); m.Write(lot); });

        /// <summary>The item a cell change puts into its cell: its id (ushort.MaxValue for none) and its lot.</summary>
        private static (byte Cell, ushort ID, byte Lot) CellChange(TestClient client)
        {
            var change = client.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
            // Skips two bytes, takes the cell, skips one more, then reads the item id.
            change.ReadBytes(2);
            byte cell = change.ReadByte();
            change.ReadByte();
            ushort id = change.ReadUInt16();
            // The lot byte is read only when the id is not ushort.MaxValue, so an emptied cell
            // comes back as (cell, 65535, 0).
            return (cell, id, id == ushort.MaxValue ? (byte)0 : change.ReadByte());
        }

        /// <summary>
        /// Joins the bag rows (storage type 9) as cell:item x lot in cell order, taking the lot
        /// from the option of type 20; "1:3x10,2:5x3" is 10 of item 3 in cell 1 and 3 of item 5 in
        /// cell 2. The inner join leaves out any item without a type-20 option.
        /// </summary>
        private static string Bagged(int charNo) => Convert.ToString(ZoneFixture.Query(
            "SELECT GROUP_CONCAT(i.nStorage, ':', i.nItemID, 'x', o.nOptionData ORDER BY i.nStorage) FROM tItem i " +
            $"JOIN tItemOptions o ON o.nItemKey = i.nItemKey AND o.nOptionType = 20 WHERE i.nCharNo = {charNo} AND i.nStorageType = 9"));

        private static NetworkMessage GameLog(int type)
        {
            // Allows 10 seconds in all, discarding logs whose leading Int32 differs from type; the
            // returned message is positioned just after that type.
            var end = DateTime.UtcNow.AddSeconds(10);
            // The remaining time is recomputed on each pass and clamped at zero, so a pass after
            // the deadline takes without waiting.
            while (ZoneProcess.GameLogs.TryTake(out var log, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (log.ReadInt32() == type)
                    return log;
            throw new TimeoutException("no game log of type " + type);
        }

        [Fact]
        public void MovesSwapsSplitsAndArrangingAreSavedAndASplitLargerThanTheStackIsRefused()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                // The 10 HP potions moved from cell 0 into empty cell 10 bring one change, (10, 3,
                // 10).
                Reloc(admin, 0, Bag, 10, Bag);
                Assert.Equal((10, 3, 10), CellChange(admin));
                admin.Expect(NETCOMMAND.NC_ITEM_RELOC_ACK);
                // Moving them onto cell 1, which holds the 5 SP potions (item 4), swaps the two
                // stacks: cell 10 gets 4x5 and cell 1 gets 3x10.
                Reloc(admin, 10, Bag, 1, Bag);
                Assert.Equal((10, 4, 5), CellChange(admin));
                Assert.Equal((1, 3, 10), CellChange(admin));
                // Splitting 4 off the 5 SP potions in cell 10 leaves 1 behind; the target cell's
                // change arrives first.
                Split(admin, 10, 5, 4);
                Assert.Equal((5, 4, 4), CellChange(admin));
                Assert.Equal((10, 4, 1), CellChange(admin));
                admin.Expect(NETCOMMAND.NC_ITEM_SPLIT_ACK);

                // Asking for 40 from a stack of 1 gets no ack within 2 seconds, and the saved bag
                // still shows 1 in cell 10.
                Split(admin, 10, 6, 40);
                Assert.Null(admin.Next(NETCOMMAND.NC_ITEM_SPLIT_ACK, 2000));
                NetworkingTests.WaitFor(() => Bagged(1) == "1:3x10,2:5x3,5:4x4,10:4x1");

                // Only one cell change is awaited before polling; arranging moves cells 1, 2, 5
                // and 10 into cells 0 to 3, with both SP potion stacks ahead of the HP stones.
                admin.Send(NETCOMMAND.NC_ITEM_AUTO_ARRANGE_INVEN_REQ);
                admin.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                NetworkingTests.WaitFor(() => Bagged(1) == "0:3x10,1:4x4,2:4x1,3:5x3");
            }
        }

        [Fact]
        public void AWholeStackSplitLeavesItsCellEmptyAndASplitIntoAClosedStorageIsRefused()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                // A split whose target state is Storage gets no ack while the storage is closed.
                admin.Send(NETCOMMAND.NC_ITEM_SPLIT_REQ, m => { m.Write((byte)0); m.Write(Bag); m.Write((byte)4); m.Write(Storage); m.Write(1); });
                Assert.Null(admin.Next(NETCOMMAND.NC_ITEM_SPLIT_ACK, 1000));

                // all 3 HP stones into a free cell, then 4 HP potions split off and all 4 put back onto their stack
                Split(admin, 2, 6, 3);
                // A whole-stack split brings two changes: the full lot in cell 6, then cell 2
                // emptied.
                Assert.Equal((6, 5, 3), CellChange(admin));
                Assert.Equal((2, ushort.MaxValue, 0), CellChange(admin));
                Split(admin, 0, 7, 4);
                Assert.Equal((7, 3, 4), CellChange(admin));
                Assert.Equal((0, 3, 6), CellChange(admin));
                // The 4 in cell 7 go back onto cell 0, making 10 again and emptying cell 7.
                Split(admin, 7, 0, 4);
                Assert.Equal((0, 3, 10), CellChange(admin));
                Assert.Equal((7, ushort.MaxValue, 0), CellChange(admin));
                NetworkingTests.WaitFor(() => Bagged(1) == "0:3x10,1:4x5,6:5x3");
            }
        }

        [Fact]
        public void ADroppedItemIsSeenAndLoggedAndPickedUpAgainButAnItemThatIsNotThereIsNot()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                admin.Login("Admin", 1);
                // Drop request for cell 2 of the bag, lot 3, at (500, 500); the program first asks
                // a server-menu question, and after the reply with byte 0 cell 2 is emptied.
                admin.Send(NETCOMMAND.NC_ITEM_DROP_REQ, m => { m.Write((byte)2); m.Write(Bag); m.Write(3); m.Write(500); m.Write(500); });
                admin.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
                admin.Send(NETCOMMAND.NC_MENU_SERVERMENU_ACK, m => m.Write((byte)0));
                Assert.Equal((2, ushort.MaxValue, 0), CellChange(admin));
                ushort handle;
                NetworkMessage dropped;
                do // items other tests left on the ground are listed too: the HP stones (item 5) are Admin's
                {
                    dropped = other.Expect(NETCOMMAND.NC_BRIEFINFO_DROPEDITEM_CMD);
                    // The handle is read before the item id, so the kept handle belongs to the
                    // entry whose id, 5, ends the loop.
                    handle = dropped.ReadUInt16();
                }
                while (dropped.ReadUInt16() != 5);
                // The game log of type 5 must carry 1 and then 5 as its next two Int32 values.
                var log = GameLog(5);
                Assert.Equal((1, 5), (log.ReadInt32(), log.ReadInt32()));
                NetworkingTests.WaitFor(() => Bagged(1) == "0:3x10,1:4x5");

                // Handle 65534 names nothing on the ground, so no pick ack arrives within a
                // second.
                admin.Send(NETCOMMAND.NC_ITEM_PICK_REQ, m => m.Write((ushort)(ushort.MaxValue - 1)));
                Assert.Null(admin.Next(NETCOMMAND.NC_ITEM_PICK_ACK, 1000));
                admin.Send(NETCOMMAND.NC_ITEM_PICK_REQ, m => m.Write(handle));
                admin.Expect(NETCOMMAND.NC_ITEM_PICK_ACK);
                Assert.Equal((2, 5, 3), CellChange(admin));
                // A successful pick puts the 3 stones back in cell 2 and removes the item from
                // other's view.
                other.Expect(NETCOMMAND.NC_BRIEFINFO_BRIEFINFODELETE_CMD);
                NetworkingTests.WaitFor(() => Bagged(1) == "0:3x10,1:4x5,2:5x3");
            }
        }

        [Fact]
        public void OthersSeeTheWeaponAndTheArmourTakenOffAndPutOn()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                admin.Login("Admin", 1);
                other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);

                // Each slot, 12 and then 8, takes one round: unequip into bag cell 20, check that
                // other sees the slot emptied, then equip back from cell 20.
                foreach (byte slot in new byte[] { 12, 8 })
                {
                    admin.Send(NETCOMMAND.NC_ITEM_UNEQUIP_REQ, m => { m.Write(slot); m.Write((byte)20); });
                    var off = other.Expect(NETCOMMAND.NC_BRIEFINFO_UNEQUIP_CMD);
                    off.ReadUInt16();
                    Assert.Equal(slot, off.ReadByte());

                    admin.Send(NETCOMMAND.NC_ITEM_EQUIP_REQ, m => m.Write((byte)20));
                    // The put-on broadcast differs by slot: weapon change for 12, upgrade change
                    // for 8.
                    other.Expect(slot == 12 ? NETCOMMAND.NC_BRIEFINFO_CHANGEWEAPON_CMD : NETCOMMAND.NC_BRIEFINFO_CHANGEUPGRADE_CMD);
                }
                // Both worn items must end up in box 8 again.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nCharNo = 1 AND nStorageType = 8")) == 2);
            }
        }

        [Fact]
        public void UsingPotionsAndSoulStonesHealsAndCountsDownAndStonesCostMoney()
        {
            // Fighter's money is set to 10 before login so that its soul-stone purchase below
            // fails.
            ZoneFixture.Query("UPDATE tCharacter SET nMoney = 10 WHERE sID = 'Fighter'");
            using (var poor = new TestClient())
            using (var admin = new TestClient())
            {
                poor.Login("Fighter", 2);
                admin.Login("Admin", 1);
                admin.Chat("&sethp 100");
                // Skips any HP change that arrives before the one for 100.
                while (admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadInt32() != 100)
                {
                }

                // Using bag cell 0 (second byte 9, the bag's box) raises HP from 100 to 150 and
                // cuts the potion lot from 10 to 9.
                admin.Send(NETCOMMAND.NC_ITEM_USE_REQ, m => { m.Write((byte)0); m.Write((byte)9); });
                Assert.Equal(150, admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadInt32());
                Assert.Equal((0, 3, 9), CellChange(admin));
                Assert.Equal(1, GameLog(6).ReadInt32());

                admin.Send(NETCOMMAND.NC_SOULSTONE_HP_USE_REQ);
                // Only a rise above 150 is checked, not a fixed amount.
                Assert.True(admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadInt32() > 150);
                admin.Expect(NETCOMMAND.NC_SOULSTONE_HP_USESUC_ACK);
                admin.Chat("&setsp 10");
                admin.Send(NETCOMMAND.NC_SOULSTONE_SP_USE_REQ);
                admin.Expect(NETCOMMAND.NC_SOULSTONE_SP_USESUC_ACK);

                // Buying one HP stone must leave money below 1000 and return a first ushort of 3
                // in the ack.
                admin.Send(NETCOMMAND.NC_SOULSTONE_HP_BUY_REQ, m => m.Write((ushort)1));
                Assert.True(admin.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadInt64() < 1000);
                Assert.Equal(3, admin.Expect(NETCOMMAND.NC_SOULSTONE_HP_BUY_ACK).ReadUInt16());

                // The buy-fail ack comes and no buy ack follows within a second.
                poor.Send(NETCOMMAND.NC_SOULSTONE_HP_BUY_REQ, m => m.Write((ushort)1));
                poor.Expect(NETCOMMAND.NC_SOULSTONE_BUYFAIL_ACK);
                Assert.Null(poor.Next(NETCOMMAND.NC_SOULSTONE_HP_BUY_ACK, 1000));
            }
        }

        [Fact]
        public void MakeItemPutsTheNamedItemIntoTheAdminsBagAndRefusesAnUnknownName()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                admin.Chat("&makeitem RedGem");
                // The made item lands in cell 3, the first free cell after the seeded 0 to 2, as
                // 10 of item 7.
                Assert.Equal((3, 7, 10), CellChange(admin));
                NetworkingTests.WaitFor(() => Bagged(1).EndsWith("3:7x10"));

                admin.Chat("&makeitem NoSuchItem");
                var notice = admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD);
                // An unknown name is answered with this notice, read as a length byte and its
                // characters.
                Assert.Equal("The item was not found.", notice.ReadString(notice.ReadByte()));
            }
        }

        [Fact]
        public void TheAccountStorageTakesItemsAndMoneyAndRefusesToGiveMoreThanItHolds()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                // nothing goes into a closed storage; it opens anywhere only with a storage card's buff (Admin's, not Fighter's)
                fighter.Login("Fighter", 2);
                admin.Login("Admin", 1);
                Reloc(admin, 0, Bag, 4, Storage);
                Assert.NotEqual(0x0341, admin.Expect(NETCOMMAND.NC_ITEM_RELOC_ACK).ReadUInt16());
                // Both clients ask to open; only Admin gets the open-storage menu, and Fighter
                // gets none within a second.
                fighter.Send(NETCOMMAND.NC_ITEM_ACCOUNT_STORAGE_OPEN_CMD);
                admin.Send(NETCOMMAND.NC_ITEM_ACCOUNT_STORAGE_OPEN_CMD);
                admin.Expect(NETCOMMAND.NC_MENU_OPENSTORAGE_CMD);
                Assert.Null(fighter.Next(NETCOMMAND.NC_MENU_OPENSTORAGE_CMD, 1000));

                // Once open, the same move succeeds, and item key 3 is saved as storage type 6,
                // cell 4, with no character (null read as 0 through IFNULL).
                Reloc(admin, 0, Bag, 4, Storage);
                Assert.Equal((4, 3, 10), CellChange(admin));
                admin.Expect(NETCOMMAND.NC_ITEM_RELOC_ACK);
                NetworkingTests.WaitFor(() => Convert.ToString(ZoneFixture.Query("SELECT CONCAT(nStorageType, ':', nStorage, ':', IFNULL(nCharNo, 0)) FROM tItem WHERE nItemKey = 3")) == "6:4:0");
                Reloc(admin, 4, Storage, 7, Bag);
                Assert.Equal((7, 3, 10), CellChange(admin));

                // 600 stored after depositing 100 means 500 were stored before; withdrawing 50
                // leaves 550.
                admin.Send(NETCOMMAND.NC_ITEM_DEPOSIT_REQ, m => m.Write(100L));
                var deposit = admin.Expect(NETCOMMAND.NC_ITEM_DEPOSIT_ACK);
                Assert.Equal((0x0F80, 600L), (deposit.ReadUInt16(), deposit.ReadInt64()));
                admin.Send(NETCOMMAND.NC_ITEM_WITHDRAW_REQ, m => m.Write(50L));
                Assert.Equal(0x0F80, admin.Expect(NETCOMMAND.NC_ITEM_WITHDRAW_ACK).ReadUInt16());
                // more than is stored gives what is stored
                admin.Send(NETCOMMAND.NC_ITEM_WITHDRAW_REQ, m => m.Write(10000L));
                var all = admin.Expect(NETCOMMAND.NC_ITEM_WITHDRAW_ACK);
                Assert.Equal((0x0F80, 0L), (all.ReadUInt16(), all.ReadInt64()));
                // After the three transfers the account holds 0 and the character 1500.
                NetworkingTests.WaitFor(() => Convert.ToString(ZoneFixture.Query("SELECT CONCAT(u.nMoney, ':', c.nMoney) FROM Account.tUser u, tCharacter c WHERE u.nUserNo = 1 AND c.nCharNo = 1")) == "0:1500");
                NetworkingTests.WaitFor(() => Bagged(1).EndsWith("7:3x10"));
            }
        }

        [Fact]
        public void TheRewardAndChargedInventoriesListTheirItems()
        {
            using (var admin = new TestClient())
            {
                // Both lists are only read here, so this test changes nothing in the seed.
                admin.Login("Admin", 1);
                admin.Send(NETCOMMAND.NC_ITEM_REWARDINVENOPEN_REQ, m => m.Write((ushort)0));
                var reward = admin.Expect(NETCOMMAND.NC_ITEM_REWARDINVENOPEN_ACK);
                Assert.Equal(1, reward.ReadByte());
                reward.ReadBytes(3);
                Assert.Equal(4, reward.ReadUInt16());

                admin.Send(NETCOMMAND.NC_ITEM_CHARGEDINVENOPEN_REQ, m => m.Write((ushort)0));
                var charged = admin.Expect(NETCOMMAND.NC_ITEM_CHARGEDINVENOPEN_ACK);
                charged.ReadBytes(3);
                Assert.Equal(1, charged.ReadUInt16());
                // The single charged entry is read as three UInt32 values, 100, 20 and 1.
                Assert.Equal((100u, 20u, 1u), (charged.ReadUInt32(), charged.ReadUInt32(), charged.ReadUInt32()));
            }
        }

        [Fact]
        public void AnItemPastItsEndTimeIsRemovedAndTheClientIsTold()
        {
            // Puts option 23 of item key 101 two seconds after the database's current time, before
            // Archer logs in.
            ZoneFixture.Query("UPDATE tItemOptions SET nOptionData = UNIX_TIMESTAMP() + 2 WHERE nItemKey = 101 AND nOptionType = 23");
            using (var archer = new TestClient())
            {
                archer.Login("Archer", 3);
                // Archer's bag cell 5 is emptied after login, and the item's row is then deleted.
                Assert.Equal((5, ushort.MaxValue, 0), CellChange(archer));
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 101")) == 0);
            }
        }

        [Fact]
        public void StacksMergeUpToTheirLimitOtherItemsSwapAndEquipmentGoesToItsSlot()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                // a full stack of 99 HP potions fills the seeded 10 up to 99 and leaves 10 in cell 3
                admin.Chat("&makeitem HPPotion");
                Assert.Equal((0, 3, 99), CellChange(admin));
                Assert.Equal((3, 3, 10), CellChange(admin));
                // 99 onto 10: the target fills up to the limit, the rest stays
                Reloc(admin, 0, Bag, 3, Bag);
                Assert.Equal((3, 3, 99), CellChange(admin));
                Assert.Equal((0, 3, 10), CellChange(admin));
                // a full stack onto another item: they swap
                Reloc(admin, 3, Bag, 1, Bag);
                Assert.Equal((3, 4, 5), CellChange(admin));
                Assert.Equal((1, 3, 99), CellChange(admin));
                NetworkingTests.WaitFor(() => Bagged(1) == "0:3x10,1:3x99,2:5x3,3:4x5");

                // a second sword goes to the right hand (12), and the worn one takes its cell in the bag
                admin.Chat("&makeitem ShortSword");
                // Only the cell is checked: 4, the first free one after cells 0 to 3.
                Assert.Equal(4, CellChange(admin).Cell);
                admin.Send(NETCOMMAND.NC_ITEM_EQUIP_REQ, m => m.Write((byte)4));
                // The equip change's third byte is the slot the sword went to.
                var equip = admin.Expect(NETCOMMAND.NC_ITEM_EQUIPCHANGE_CMD);
                equip.ReadBytes(2);
                Assert.Equal(12, equip.ReadByte());
                // Item key 1 must be saved in the bag (type 9) at cell 4, the cell the new sword
                // left.
                NetworkingTests.WaitFor(() => Convert.ToString(ZoneFixture.Query("SELECT CONCAT(nStorageType, ':', nStorage) FROM tItem WHERE nItemKey = 1")) == "9:4");
            }
        }
    }
}
