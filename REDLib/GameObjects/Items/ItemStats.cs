/*
 * Holds a flat set of stat values, grouped by prefix into base values, bonuses, critical and rate
 * values, and current values. Copy gives a fully separate copy because every property is an int or
 * a decimal.
 */
namespace REDLib.GameObjects.Items
{
    /// <summary>The stats of an item: an Item holds its base values, an ItemInstance its bonuses (upgrades, options) and their sums.</summary>
    public class ItemStats
    {
        /// <summary>
        /// Base values describe the item kind and are held in Item.Stats.
        /// </summary>
        public int BaseAttackSpeed { get; set; }
        public int BaseMinDmg { get; set; }
        public int BaseMaxDmg { get; set; }
        public int BaseDef { get; set; }
        public int BaseMinMDmg { get; set; }
        public int BaseMaxMDmg { get; set; }
        public int BaseMDef { get; set; }
        public int BaseAim { get; set; }
        public int BaseEvasion { get; set; }
        public int BaseSTR { get; set; }
        public int BaseEND { get; set; }
        public int BaseDEX { get; set; }
        public int BaseINT { get; set; }
        public int BaseSPR { get; set; }
        public int BaseMaxHP { get; set; }
        public int BaseMaxSP { get; set; }
        public int BaseMaxLP { get; set; }
        public int BaseIllnessResistance { get; set; }
        public int BaseDiseaseResistance { get; set; }
        public int BaseCurseResistance { get; set; }
        public int BaseStunResistance { get; set; }

        /// <summary>
        /// ItemInstance writes bonuses from option rows and rolled random options; of these, STR,
        /// END, DEX, INT, SPR, Aim, Evasion and MaxHP are set that way.
        /// </summary>
        public int BonusMinDmg { get; set; }
        public int BonusMaxDmg { get; set; }
        public int BonusDef { get; set; }
        public int BonusMinMDmg { get; set; }
        public int BonusMaxMDmg { get; set; }
        public int BonusMDef { get; set; }
        public int BonusAim { get; set; }
        public int BonusEvasion { get; set; }
        public int BonusSTR { get; set; }
        public int BonusEND { get; set; }
        public int BonusDEX { get; set; }
        public int BonusINT { get; set; }
        public int BonusSPR { get; set; }
        public int BonusMaxHP { get; set; }
        public int BonusMaxSP { get; set; }
        public int BonusMaxLP { get; set; }
        public int BonusIllnessResistance { get; set; }
        public int BonusDiseaseResistance { get; set; }
        public int BonusCurseResistance { get; set; }
        public int BonusStunResistance { get; set; }

        public int CriticalMinDmg { get; set; }
        public int CriticalMaxDmg { get; set; }
        public int CriticalMinMDmg { get; set; }
        public int CriticalMaxMDmg { get; set; }
        /// <summary>
        /// ItemInstance keeps this in tenths in option rows and random option values, so 25 there
        /// is 2.5 here.
        /// </summary>
        public decimal CriticalRate { get; set; }
        public decimal BlockRate { get; set; }
        public decimal ToHitRate { get; set; }
        public decimal ToBlockRate { get; set; }

        public int CurrentMinDmg { get; set; }
        public int CurrentMaxDmg { get; set; }
        public int CurrentDef { get; set; }
        public int CurrentMinMDmg { get; set; }
        public int CurrentMaxMDmg { get; set; }
        public int CurrentMDef { get; set; }
        public int CurrentAim { get; set; }
        public int CurrentEvasion { get; set; }
        public int CurrentMaxHP { get; set; }
        public int CurrentMaxSP { get; set; }

        /// <summary>
        /// A memberwise clone is a full copy here because all properties are value types;
        /// ItemInstance.Duplicate relies on this to give each copy its own stats.
        /// </summary>
        internal ItemStats Copy() => (ItemStats)MemberwiseClone();
    }
}
