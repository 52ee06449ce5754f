/*
 * Holds one active skill's static data: costs, targeting, timing, damage stats, abstates, the
 * multi-hit list and special-effect values. IsDamageSkill checks all eight base damage fields of
 * Stats and is true when any one is above zero; for example, a skill whose only damage is a
 * BaseMaxMDmgRate of 50 counts.
 */
using REDLib.Collections;
using REDLib.GameObjects.Effects;

namespace REDLib.Skills
{
    /// <summary>An active skill as ActiveSkill.shn and ActiveSkillInfoServer.shn describe it.</summary>
    public class ActiveSkill
    {
        /// <summary>
        /// Backing field for Hits; it starts empty and the setter replaces null with a new empty
        /// list, so Hits can be iterated without a null check.
        /// </summary>
        private FastList<MultiHit> hits = new FastList<MultiHit>();

        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public string Name { get; set; }

        public int Step { get; set; }
        public int MaxStep { get; set; }
        public DemandType DemandType { get; set; }
        public string DemandSkillIndx { get; set; }

        /// <summary>
        /// Costs come as flat amounts and rates side by side, such as UseSP and UseSPRate.
        /// </summary>
        public int UseSP { get; set; }
        public int UseSPRate { get; set; }
        public int UseHP { get; set; }
        public int UseHPRate { get; set; }
        public int UseLP { get; set; }

        public int Range { get; set; }
        public TargetType First { get; set; }
        public TargetType Last { get; set; }
        public int DegreeRotate { get; set; }
        public int SkillDegree { get; set; }
        public int CastTime { get; set; }
        public int CoolTime { get; set; }

        /// <summary>
        /// Get-only and created with the skill, so Stats is never null; fill in its fields rather
        /// than replacing it.
        /// </summary>
        public SkillStats Stats { get; } = new SkillStats();

        public int Area { get; set; }
        public int TargetNumber { get; set; }
        public SkillEffectType EffectType { get; set; }
        public byte DemandSoul { get; set; }
        /// <summary>
        /// Unlike the lists here, it has no initializer and stays null until something assigns it.
        /// </summary>
        public FastDictionary<byte, int> DamageRateBySoul { get; set; }
        public ushort HitID { get; set; }
        public FastList<MultiHit> Hits { get => hits; set => hits = value ?? new FastList<MultiHit>(); }
        public int Group { get; set; }
        /// <summary>
        /// Get-only: abstates are added to this list, and the list itself cannot be replaced.
        /// </summary>
        public FastList<SkillAbState> AbStates { get; } = new FastList<SkillAbState>();

        public byte UsualAttack { get; set; }
        public int PyHitRate { get; set; }
        public int MaHitRate { get; set; }
        public HitType HitType { get; set; }
        public int AggroPerDamage { get; set; }
        public int AbsoluteAggro { get; set; }
        public ushort SwingTime { get; set; }
        public ushort HitTime { get; set; }
        public byte AddSoul { get; set; }

        // special effects (SkillSpecial without its SS_ prefix)
        public SpecialValue HEALAMOUNT { get; } = new SpecialValue();
        /// <summary>
        /// Each special value is get-only and created with the skill, so all of them exist even on
        /// skills without that effect.
        /// </summary>
        public SpecialValue REVIVAL { get; } = new SpecialValue();
        public SpecialValue WARPING { get; } = new SpecialValue();
        public SpecialValue HPCONVERTSP { get; } = new SpecialValue();
        public SpecialValue MANABURN { get; } = new SpecialValue();
        public SpecialValue FIRETIMEADD { get; } = new SpecialValue();
        public SpecialValue CURSETIMEADD { get; } = new SpecialValue();
        public SpecialValue POSIONTIMEADD { get; } = new SpecialValue();
        public SpecialValue MAGICFIELD_TICK { get; } = new SpecialValue();
        public SpecialValue MAGICFIELD_KEEP { get; } = new SpecialValue();

        /// <summary>A skill that hurts its targets: it has physical or magical damage (flat or a rate of the caster's).</summary>
        public bool IsDamageSkill =>
            Stats.BaseMinDmg > 0 || Stats.BaseMaxDmg > 0 || Stats.BaseMinDmgRate > 0 || Stats.BaseMaxDmgRate > 0 ||
            Stats.BaseMinMDmg > 0 || Stats.BaseMaxMDmg > 0 || Stats.BaseMinMDmgRate > 0 || Stats.BaseMaxMDmgRate > 0;
    }
}
