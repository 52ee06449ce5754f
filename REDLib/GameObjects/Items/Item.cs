/*
 * Holds the table data shared by every ItemInstance of one item kind; each instance keeps a
 * reference to it and stores its own changes apart.
 */
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Movers;
using REDLib.MiniHouse;
using REDLib.Skills;

namespace REDLib.GameObjects.Items
{
    /// <summary>The static data of an item kind (ItemInfo.shn, ItemInfoServer.shn and the tables that add to them).</summary>
    public class Item
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public string Name { get; set; }
        public ItemType Type { get; set; }
        public ItemClass Class { get; set; }
        /// <summary>
        /// Stack limit used by Inventory.AddItem, where 0 counts as 1 and turns stacking off.
        /// </summary>
        public byte MaxLot { get; set; }
        public ItemSlot Slot { get; set; }
        public GradeType ItemGradeType { get; set; }
        /// <summary>
        /// Base stat values of the kind; per-instance bonuses live in ItemInstance.Stats.
        /// </summary>
        public ItemStats Stats { get; } = new ItemStats();

        public int DemandLevel { get; set; }
        public int Grade { get; set; }

        public int BuyPrice { get; set; }
        public int SellPrice { get; set; }
        public byte BuyDemandLevel { get; set; }
        public int BuyFame { get; set; }
        public int BuyGToken { get; set; }
        public int BuyGBCoin { get; set; }

        public WeaponAttribute WeaponAttribute { get; set; }
        /// <summary>
        /// For items outside the weapon cells, GetEquipMessage sends the upgrade message only when
        /// this is above 0.
        /// </summary>
        public byte UpLimit { get; set; }
        public ItemUpgradeGroup UpgradeGroup { get; set; }
        public ushort UpgradeSuccessRatio { get; set; }
        public ushort UpgradeLuckRatio { get; set; }
        public byte UpgradeResourceMax { get; set; }
        public BelongType Binding { get; set; }
        public FastList<CharacterClass> UseClasses { get; set; } = new FastList<CharacterClass>();

        public string SkillIndx { get; set; }
        public ItemFunction Function { get; set; }
        public MarketSearch MarketCategory { get; set; }
        public ChargedEffect ChargedEffect { get; set; }

        public bool HasServerInfo { get; set; }
        public int VanishTime { get; set; }
        public int LootTime { get; set; }
        public ISEType ISEType { get; set; }
        /// <summary>
        /// Looked up in the sort list given to Inventory.AutoArrange; a null or unlisted value
        /// sorts last.
        /// </summary>
        public string ItemSortIndex { get; set; }
        /// <summary>
        /// GenerateRandomOptions rolls from this group; when it is null, no options are rolled.
        /// </summary>
        public RandomOptionGroup RandomOptionGroup { get; set; }

        public ActiveSkillInstance UseSkill { get; set; }
        public FastList<UseEffect> UseEffects { get; } = new FastList<UseEffect>();
        public AbState AbState { get; set; }
        /// <summary>
        /// When set, each new ItemInstance gets its own MoverInstance of it as its Mount.
        /// </summary>
        public Mover Mover { get; set; }
        public FastList<ItemAction> Actions { get; set; } = new FastList<ItemAction>();
        public byte EnchantMaxLot { get; set; }
    }
}
