/*
 * A flat set of stat values, mostly grouped as Base, Bonus and Current, with a Free set for the
 * five primary stats. Nothing here computes Current from the others, so setting Base or Bonus
 * leaves Current unchanged. The only derived member is CurrentMovementSpeed.
 */
namespace REDLib.GameObjects
{
    /// <summary>The base, bonus and current values of an object's (or an item's or a skill's) parameters.</summary>
    public class GameObjectStats
    {
        public int BaseSTR { get; set; }
        public int BaseEND { get; set; }
        public int BaseDEX { get; set; }
        public int BaseINT { get; set; }
        public int BaseSPR { get; set; }
        public int BonusSTR { get; set; }
        public int BonusEND { get; set; }
        public int BonusDEX { get; set; }
        public int BonusINT { get; set; }
        public int BonusSPR { get; set; }
        public int CurrentSTR { get; set; }
        public int CurrentEND { get; set; }
        public int CurrentDEX { get; set; }
        public int CurrentINT { get; set; }
        public int CurrentSPR { get; set; }
        /// <summary>
        /// Free values are a fourth, separate set for each primary stat; no member here adds them
        /// into Current.
        /// </summary>
        public int FreeSTR { get; set; }
        public int FreeEND { get; set; }
        public int FreeDEX { get; set; }
        public int FreeINT { get; set; }
        public int FreeSPR { get; set; }

        public int BaseMinDmg { get; set; }
        public int BaseMaxDmg { get; set; }
        public int BaseMinMDmg { get; set; }
        public int BaseMaxMDmg { get; set; }
        public int BaseDef { get; set; }
        public int BaseMDef { get; set; }
        public int BaseAim { get; set; }
        public int BaseEvasion { get; set; }
        public int BonusMinDmg { get; set; }
        public int BonusMaxDmg { get; set; }
        public int BonusMinMDmg { get; set; }
        public int BonusMaxMDmg { get; set; }
        public int BonusDef { get; set; }
        public int BonusMDef { get; set; }
        public int BonusAim { get; set; }
        public int BonusEvasion { get; set; }
        public int CurrentMinDmg { get; set; }
        public int CurrentMaxDmg { get; set; }
        public int CurrentMinMDmg { get; set; }
        public int CurrentMaxMDmg { get; set; }
        public int CurrentDef { get; set; }
        public int CurrentMDef { get; set; }
        public int CurrentAim { get; set; }
        public int CurrentEvasion { get; set; }
        /// <summary>
        /// Critical damage bounds are stored apart from the normal Current bounds and are not
        /// derived from them.
        /// </summary>
        public int CriticalMinDmg { get; set; }
        public int CriticalMaxDmg { get; set; }
        public int CriticalMinMDmg { get; set; }
        public int CriticalMaxMDmg { get; set; }
        /// <summary>
        /// CurrentShield stands alone, with no Base or Bonus counterpart.
        /// </summary>
        public int CurrentShield { get; set; }

        /// <summary>
        /// These rate bonuses are ints kept apart from the flat Bonus values, and nothing here
        /// applies them.
        /// </summary>
        public int BonusDmgRate { get; set; }
        public int BonusMDmgRate { get; set; }
        public int BonusDefRate { get; set; }
        public int BonusMDefRate { get; set; }

        /// <summary>
        /// These rates are decimal, unlike the int stats, so fractional values are stored exactly
        /// in base ten instead of being rounded in binary.
        /// </summary>
        public decimal CriticalRate { get; set; }
        public decimal BlockRate { get; set; }
        public decimal ToHitRate { get; set; }
        public decimal ToBlockRate { get; set; }

        public int BaseMaxHP { get; set; }
        public int BaseMaxSP { get; set; }
        public int BaseMaxLP { get; set; }
        public int BonusMaxHP { get; set; }
        public int BonusMaxSP { get; set; }
        public int BonusMaxLP { get; set; }
        public int CurrentMaxHP { get; set; }
        public int CurrentMaxSP { get; set; }
        public int CurrentMaxLP { get; set; }
        /// <summary>
        /// CurrentMinHP sits beside CurrentHP, but nothing here clamps CurrentHP, SP or LP between
        /// a minimum and their Current maxima, so a caller can set them above the maximum or below
        /// zero.
        /// </summary>
        public int CurrentMinHP { get; set; }
        public int CurrentHP { get; set; }
        public int CurrentSP { get; set; }
        public int CurrentLP { get; set; }

        /// <summary>
        /// The stone counts have Bonus and Current maxima but no Base maximum here; Parameters
        /// carries MaxHPStones and MaxSPStones for each class and level.
        /// </summary>
        public int BonusMaxHPStones { get; set; }
        public int BonusMaxSPStones { get; set; }
        public int CurrentMaxHPStones { get; set; }
        public int CurrentMaxSPStones { get; set; }
        public int CurrentHPStones { get; set; }
        public int CurrentSPStones { get; set; }

        public int BaseIllnessResistance { get; set; }
        public int BaseDiseaseResistance { get; set; }
        public int BaseCurseResistance { get; set; }
        public int BaseStunResistance { get; set; }
        /// <summary>
        /// Bleed, move speed and fear resistance have only Base values, with no Bonus or Current.
        /// </summary>
        public int BaseBleedResistance { get; set; }
        public int BaseMoveSpeedResistance { get; set; }
        public int BaseFearResistance { get; set; }
        public int BonusIllnessResistance { get; set; }
        public int BonusDiseaseResistance { get; set; }
        public int BonusCurseResistance { get; set; }
        public int BonusStunResistance { get; set; }
        public int CurrentIllnessResistance { get; set; }
        public int CurrentDiseaseResistance { get; set; }
        public int CurrentCurseResistance { get; set; }
        public int CurrentStunResistance { get; set; }

        public int BaseWalkSpeed { get; set; }
        public int BaseRunSpeed { get; set; }
        public int BonusWalkSpeed { get; set; }
        public int BonusRunSpeed { get; set; }
        public int CurrentWalkSpeed { get; set; }
        public int CurrentRunSpeed { get; set; }

        /// <summary>The speed the object moves at now: its run speed, or its walk speed when it has no run speed.</summary>
        public int CurrentMovementSpeed => CurrentRunSpeed > 0 ? CurrentRunSpeed : CurrentWalkSpeed;

        /// <summary>
        /// AttackSpeed has Base, Bonus and Current values, while BonusCastingTime has neither a
        /// Base nor a Current.
        /// </summary>
        public int BaseAttackSpeed { get; set; }
        public int BonusAttackSpeed { get; set; }
        public int CurrentAttackSpeed { get; set; }
        public int BonusCastingTime { get; set; }

        /// <summary>
        /// CurrentEXP is a long, the same type CharacterCommon.GetNextEXP returns, so the two
        /// compare without conversion.
        /// </summary>
        public long CurrentEXP { get; set; }
        public int KillPoints { get; set; }
        /// <summary>
        /// EXPRate and DropRate start at 1.0, while every other field here starts at 0.
        /// </summary>
        public double EXPRate { get; set; } = 1.0;
        public double DropRate { get; set; } = 1.0;
    }
}
