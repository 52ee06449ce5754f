/*
 * Checks game rules on objects built in memory, with no server running. It covers stacking and
 * cell choice in an inventory, which objects a position can see, and walkable cells read from the
 * town's block file in the repository. It also checks the stat sum StatService computes. The stats
 * test assigns the static tables Program.ChrCommon and Program.ParamServer, so anything else in
 * the same process reading them sees these values.
 */
using System.IO;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.World;
using Xunit;
using ZoneServer.Services;
using ZoneServer.Tests.Zone;

namespace ZoneServer.Tests.REDLib
{
    public class GameRulesTests
    {
        /// <summary>
        /// Shared template whose MaxLot of 99 is the most one cell holds in these asserts.
        /// </summary>
        private static readonly Item Potion = new Item { ID = 3, IndxName = "HPPotion", MaxLot = 99 };

        [Fact]
        public void InventoryStacksOntoPartStacksThenTakesTheLowestFreeCellsAndRefusesWhatDoesNotFit()
        {
            var bag = new Character().GetInventory(InventoryType.ItemBag);
            var old = new ItemInstance(Potion) { InventoryNo = 1, Lot = 90 };
            bag.AddItem(old);

            var bought = new ItemInstance(Potion);
            // 90 + 20 is more than 99. The part stack at cell 1 takes 9 to reach 99, and the other
            // 11 go into the new instance, placed in cell 0, the lowest free cell. Both instances
            // are reported as modified.
            Assert.True(bag.AddItem(bought, 20, out FastList<ItemInstance> modified));
            Assert.Equal(99, old.Lot);
            Assert.Same(bought, bag.GetItem(0));
            Assert.Equal(11, bought.Lot);
            Assert.Equal(2, modified.Count);

            // a lot bigger than the free cells can hold changes nothing
            int cells = bag.Capacity;
            // 99 for every cell cannot fit once two cells are taken, so the call fails without
            // placing anything and the bag keeps its two items.
            Assert.False(bag.AddItem(new ItemInstance(Potion), 99 * cells, out _));
            Assert.Equal(2, bag.Items.Count);
            Assert.True(bag.GetFreeSlot(out byte free));
            // Cells 0 and 1 are taken, so the lowest free cell is 2.
            Assert.Equal(2, free);
        }

        [Fact]
        public void PositionSeesTheObjectsOfItsMapWithinSight()
        {
            var map = new MapInstance(new Map { IndxName = "Rou", Sight = 500 });
            // With sight 500, near is (300, 400) away, exactly 500, and far is (300, 401) away,
            // about 500.8.
            var me = new MobInstance(new Mob()) { Position = new Position(map, 100, 100, 0) };
            var near = new MobInstance(new Mob()) { Position = new Position(map, 400, 500, 0) };
            var far = new MobInstance(new Mob()) { Position = new Position(map, 400, 501, 0) };
            map.ActiveObjects.AddRange(new GameObject[] { me, near, far });

            var seen = me.Position.GetSurroundingObjects(map.Map.Sight);
            // A distance equal to the sight counts as seen, a fraction more does not, and the
            // object at the centre is left out of its own result.
            Assert.Equal(new GameObject[] { near }, seen.ToArray());
        }

        [Fact]
        public void BlockInfoOfTheShippedTownAnswersWhereItCanBeWalked()
        {
            var info = new BlockInfo();
            // Builds BlockInfo from the file's header: an int that Width is eight times, then the
            // height, then ShortBlockCount bytes of the grid. The file must exist under
            // data/BlockInfo in the repository root.
            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(ZoneProcess.RepositoryRoot, "data", "BlockInfo", "Rou.shbd"))))
            {
                info.ShortWidth = reader.ReadInt32();
                info.Width = info.ShortWidth * 8;
                info.Height = reader.ReadInt32();
                info.MoveBlockBytes = reader.ReadBytes(info.ShortBlockCount);
            }

            // true means the cell can be walked on.
            Assert.True(info.BlockCheck(500, 500));
            Assert.False(info.BlockCheck(450, 610)); // the wall north of the square
            Assert.True(info.BlockCheck(450, 599));
            // A negative coordinate answers false instead of failing.
            Assert.False(info.BlockCheck(-1, 500));
            Assert.False(info.BlockCheck(500, 1024));
        }

        [Fact]
        public void StatsAddUpFromClassLevelFreePointsAndWhatIsWorn()
        {
            // Static tables that StatService.Calculate below works from; assigning them here
            // replaces them for the whole process.
            Program.ChrCommon = new CharacterCommon { WalkSpeed = 33, RunSpeed = 115, AttackSpeed = 2000 };
            Program.ParamServer = new FastConcurrentDictionary<CharacterClass, FastDictionary<int, Parameters>>();
            var chart = new FastDictionary<int, Parameters>
            {
                [1] = new Parameters { STR = 6, END = 5, DEX = 3, INT = 1, SPR = 1, MaxHP = 200, MaxSP = 60 },
                [2] = new Parameters { STR = 12, END = 10, DEX = 6, INT = 2, SPR = 2, MaxHP = 300, MaxSP = 70 }
            };
            // Only the Warrior chart exists, with levels 1 and 2, and the level-2 row is the one
            // the character uses.
            Program.ParamServer.Add(CharacterClass.Warrior, chart);

            var fighter = new Character { Class = CharacterClass.Warrior, Level = 2 };
            fighter.Stats.FreeEND = 2;
            var sword = new Item { ID = 1, MaxLot = 1 };
            sword.Stats.BaseMinDmg = 8;
            sword.Stats.BaseMaxDmg = 12;
            sword.Stats.BaseMaxHP = 15;
            sword.Stats.BaseAttackSpeed = 1000;
            // The only worn item sits in the right-hand weapon cell of the equipped inventory.
            fighter.GetInventory(InventoryType.Equipped).AddItem(new ItemInstance(sword) { InventoryNo = (byte)EquippedPosition.RHWeapon });

            StatService.Calculate(fighter);

            Assert.Equal(12, fighter.Stats.CurrentSTR);
            // Worked sum: the level-2 MaxHP of 300, plus the sword's 15, plus 5 for each of the 2
            // free END points, gives 325.
            Assert.Equal(300 + 15 + 2 * 5, fighter.Stats.CurrentMaxHP);
            // Damage is the level-2 STR of 12 plus the weapon's base damage, giving 20 to 24.
            Assert.Equal(12 + 8, fighter.Stats.CurrentMinDmg);
            Assert.Equal(12 + 12, fighter.Stats.CurrentMaxDmg);
            Assert.Equal(10 + 1, fighter.Stats.CurrentDef);
            // The weapon's 1000 replaces the common 2000 rather than adding to it.
            Assert.Equal(1000, fighter.Stats.CurrentAttackSpeed);
        }
    }
}
