/*
 * Drives a seeded smith character through the item-improvement requests: weapon upgrade stones,
 * random option scrolls, mount merging, chat colour dice, monster licences and gem sockets. Each
 * test logs in through Smith(), sends raw requests whose first reply field is a result code, and
 * checks the database with Option() or direct counts. Upgrade() and AddGem() package the two
 * requests that are sent repeatedly. The constructor reseeds the database, so each test starts
 * from the bag listed below however many items earlier tests used up.
 */
using System;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>Smith's bag (sql/90_seed.sql): 0 a Claymore, 1 sure stones, 2 plain stones, 3 a stone of another grade, 4 and 5 red gems,
    /// 6 a blue gem, 7 option scrolls, 8 and 9 horses, 10 chat colour dice, 11 and 12 Slime licences, 13 armour, 14 a Claymore with
    /// gems in sockets 0 and 2, 15 and 16 Claymores.</summary>
    [Collection("zone clients")]
    public class UpgradeTests
    {
        /// <summary>
        /// Storage codes written next to a cell number in requests; Bag is the storage the seeded
        /// cells listed above live in.
        /// </summary>
        private const byte Bag = 36, Equipped = 32;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reseed runs before every test and
        /// items consumed by one test are back for the next.
        /// </summary>
        public UpgradeTests() => ZoneFixture.Reseed();

        /// <summary>
        /// Logs in character 60 and returns only after its NC_BAT_LPCHANGE_CMD has arrived.
        /// </summary>
        private static TestClient Smith()
        {
            var smith = new TestClient();
            smith.Login("Smith", 60);
            smith.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);
            return smith;
        }

        /// <summary>
        /// MAX over the matching rows with COALESCE gives 0 when the item has no option of that
        /// type, so an absent option and a zero value look the same to the tests.
        /// </summary>
        private static long Option(int itemKey, int type) =>
            Convert.ToInt64(ZoneFixture.Query($"SELECT COALESCE(MAX(nOptionData), 0) FROM tItemOptions WHERE nItemKey = {itemKey} AND nOptionType = {type}"));

        /// <summary>
        /// Writes the weapon cell, the stone cell, then the fixed bytes and int the request layout
        /// needs, and returns the first UInt16 of the ack, the result code the tests compare.
        /// </summary>
        private static ushort Upgrade(TestClient smith, byte weapon, byte stone)
        {
            smith.Send(NETCOMMAND.NC_ITEM_UPGRADE_REQ, m => { m.Write(weapon); m.Write(stone); m.Write((byte)255); m.Write((byte)255); m.Write(0); m.Write((byte)255); });
            return smith.Expect(NETCOMMAND.NC_ITEM_UPGRADE_ACK).ReadUInt16();
        }

        /// <summary>
        /// The gem is always taken from Bag; the equipment's storage is passed separately so
        /// equipped items could be targeted.
        /// </summary>
        private static ushort AddGem(TestClient smith, byte equip, byte equipState, byte gem)
        {
            smith.Send(NETCOMMAND.NC_ITEM_ENCHANT_ADD_GEM_REQ, m => { m.Write(equip); m.Write(equipState); m.Write(gem); m.Write(Bag); });
            return smith.Expect(NETCOMMAND.NC_ITEM_ENCHANT_ADD_GEM_ACK).ReadUInt16();
        }

        [Fact]
        public void AStoneRaisesTheWeaponWhoseLevelIsSavedAndShownWhenWornAndAnUnfitStoneIsRefused()
        {
            // The second client is logged in first so it is in view when Smith equips the weapon.
            using (var other = new TestClient())
            {
                other.Login("Fighter", 2);
                // Consumes the watcher's own weapon notice so the Expect further down gets
                // Smith's.
                other.Expect(NETCOMMAND.NC_BRIEFINFO_CHANGEWEAPON_CMD); // its own
                using (var smith = Smith())
                {
                    // Sure stones raise the Claymore; a stone of another grade on the same
                    // Claymore returns a different code.
                    Assert.Equal(2243, Upgrade(smith, 0, 1));
                    Assert.Equal(2242, Upgrade(smith, 0, 3));
                    // Polled rather than read once: item 500's type-21 option reaches 1 and item
                    // 501's type-20 option reaches 9.
                    NetworkingTests.WaitFor(() => Option(500, 21) == 1 && Option(501, 20) == 9);
                    // The refused stone of cell 3 is still in the bag.
                    Assert.Equal(1, Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 503")));

                    smith.Send(NETCOMMAND.NC_ITEM_EQUIP_REQ, m => m.Write((byte)0));
                    var shown = other.Expect(NETCOMMAND.NC_BRIEFINFO_CHANGEWEAPON_CMD);
                    // Skips the first field; the level byte that follows 120 is the 1 gained
                    // above.
                    shown.ReadUInt16();
                    Assert.Equal(120, shown.ReadUInt16());
                    Assert.Equal(1, shown.ReadByte());
                }
            }
        }

        [Fact]
        public void ChangedRandomOptionsAreRolledAndKeptOnlyWhenAccepted()
        {
            using (var smith = Smith())
            {
                // Scroll of cell 7 on the Claymore of cell 15.
                smith.Send(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_REQ, m => { m.Write((byte)15); m.Write((byte)7); });
                Assert.Equal(12872, smith.Expect(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACK).ReadUInt16());
                NetworkingTests.WaitFor(() => Option(515, 22) == 1 && Option(507, 20) == 2);
                // Until the accept, the rolled options are not written to item 515's type-1
                // option.
                Assert.Equal(0, Option(515, 1));

                // moved to cell 20 before the accept, it keeps the options rolled for it
                smith.Send(NETCOMMAND.NC_ITEM_RELOC_REQ, m => { m.Write((byte)15); m.Write(Bag); m.Write((byte)20); m.Write(Bag); });
                smith.Expect(NETCOMMAND.NC_ITEM_RELOC_ACK);
                smith.Send(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_REQ);
                Assert.Equal(12872, smith.Expect(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_ACK).ReadUInt16());
                // ClaymoreOption rolls both of its options, STR and DEX, from 1 to 5
                NetworkingTests.WaitFor(() => Option(515, 1) > 0);
                Assert.InRange(Option(515, 1), 1, 5);
                Assert.InRange(Option(515, 3), 1, 5);
            }
        }

        [Fact]
        public void AMountTakesInAnotherAndRisesAGrade()
        {
            using (var smith = Smith())
            {
                // The horse of cell 9 is merged into the horse of cell 8.
                smith.Send(NETCOMMAND.NC_ITEM_MOVER_UPGRADE_REQ, m => { m.Write((byte)8); m.Write((byte)9); });
                Assert.Equal(12840, smith.Expect(NETCOMMAND.NC_ITEM_MOVER_UPGRADE_ACK).ReadUInt16());
                // Read at once, without polling; item 509 is gone afterwards.
                Assert.Equal(1, Option(508, 24));
                Assert.Equal(0, Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 509")));
            }
        }

        [Fact]
        public void AChatColourDiceChangesTheFontColourAndIsUsedUp()
        {
            using (var smith = Smith())
            {
                smith.Send(NETCOMMAND.NC_ITEM_CHAT_COLOR_CHANGE_REQ, m => m.Write((byte)10));
                var changed = smith.Expect(NETCOMMAND.NC_ITEM_CHAT_COLOR_CHANGE_ACK);
                Assert.Equal(13824, changed.ReadUInt16());
                // The colour comes from the ack and must also be what was stored for character 60.
                byte colour = changed.ReadByte();
                Assert.InRange(colour, 1, 2);
                Assert.Equal(colour, Convert.ToInt32(ZoneFixture.Query("SELECT nChatFontColor FROM tCharacter WHERE nCharNo = 60")));
                NetworkingTests.WaitFor(() => Option(510, 20) == 1);
            }
        }

        [Fact]
        public void ALicenceRegistersOnAWeaponOnceAndNotOnArmour()
        {
            using (var smith = Smith())
            {
                // The ack carries five bytes before the result code, which are skipped.
                ushort License(byte license, byte weapon, byte weaponState)
                {
                    smith.Send(NETCOMMAND.NC_WT_LICENSE_REQ, m => { m.Write(license); m.Write(Bag); m.Write(weapon); m.Write(weaponState); m.Write((byte)0); });
                    var ack = smith.Expect(NETCOMMAND.NC_WT_LICENSE_ACK);
                    ack.ReadBytes(5);
                    return ack.ReadUInt16();
                }

                // The first licence registers monster 4 in slot 0 of item 500.
                Assert.Equal(2489, License(11, 0, Bag));
                Assert.Equal(4, Convert.ToInt32(ZoneFixture.Query("SELECT nMobID FROM tItemLicense WHERE nItemKey = 500 AND nSlot = 0")));
                // A second licence on the same weapon and a licence on armour give other codes.
                Assert.Equal(2491, License(12, 0, Bag));
                Assert.Equal(2492, License(12, 13, Bag));
                // Only one of the two licences was consumed.
                Assert.Equal(1, Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nItemKey IN (511, 512)")));
            }
        }

        [Fact]
        public void UpgradeRatesSocketCountAndGemRules()
        {
            using (var smith = Smith())
            {
                // a plain stone (no success ratio) succeeds three times in four: each Claymore takes plain stones to its limit or its
                // first failure, and every stone is used up; a failure up to level 3 keeps the level, above it may lower it
                int tries = 0, failures = 0;
                // The loop breaks after the first failing Claymore, so later cells are only used
                // when earlier ones reach the limit.
                foreach (var (cell, key) in new[] { (0, 500), (15, 515), (16, 516) })
                {
                    int level = 0;
                    // Each call counts as a try; the loop stops on 2250, 2245 or 2246, with 2243
                    // adding a level and 2246 taking one away.
                    for (ushort result = 0; result != 2250 && result != 2245 && result != 2246; tries++)
                    {
                        result = Upgrade(smith, (byte)cell, 2);
                        level += result == 2243 ? 1 : result == 2246 ? -1 : 0;
                        Assert.Contains(result, new ushort[] { 2243, 2245, 2246, 2250 });
                    }
                    // A Claymore that reaches 12 ends on a refused try that used no stone, so that
                    // try is taken back; otherwise the stop was a failure. Example: three 2243
                    // then a 2245 leaves level 3 and tries 4, so the check below waits for 36
                    // stones.
                    if (level == 12)
                        tries--;
                    else
                        failures++;
                    NetworkingTests.WaitFor(() => Option(key, 21) == level);
                    if (failures > 0)
                        break;
                }
                // Exactly one Claymore must have stopped on a failure before the loop ended.
                Assert.Equal(1, failures);
                NetworkingTests.WaitFor(() => Option(502, 20) == 40 - tries);

                // the Claymore of cell 14 has gems in sockets 0 and 2: the next goes into 1, then it is full
                Assert.Equal(8320, AddGem(smith, 14, Bag, 6));
                // The new gem landed in socket 1, between the two already filled.
                Assert.Equal(124, Convert.ToInt32(ZoneFixture.Query("SELECT nGemID FROM tItemEnchant WHERE nEquipmentItemKey = 514 AND nGemSocketIndex = 1")));
                Assert.Equal(8325, AddGem(smith, 14, Bag, 5));
                // a gem goes into the weapon's first free socket and is used up; the same gem twice in one weapon, and a gem in
                // armour, are refused
                Assert.Equal(8320, AddGem(smith, 0, Bag, 4));
                // Gem of cell 4 goes into socket 0 of item 500, and item 504 is deleted.
                Assert.Equal(7, Convert.ToInt32(ZoneFixture.Query("SELECT nGemID FROM tItemEnchant WHERE nEquipmentItemKey = 500 AND nGemSocketIndex = 0")));
                Assert.Equal(0, Convert.ToInt32(ZoneFixture.Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 504")));
                // A second red gem on the same weapon, and any gem on armour, get refusal codes.
                Assert.Equal(8328, AddGem(smith, 0, Bag, 5));
                Assert.Equal(8323, AddGem(smith, 13, Bag, 5));
            }
        }
    }
}
