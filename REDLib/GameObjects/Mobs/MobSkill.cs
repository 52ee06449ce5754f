using REDLib.Skills;

namespace REDLib.GameObjects.Mobs
{
    /// <summary>An attack of a mob (a MobWeapon.shn row): the skill it uses, how often and how fast, and its own damage.</summary>
    public class MobSkill : ActiveSkillInstance
    {
        public MobSkill(ActiveSkill activeSkill) : base(activeSkill)
        {
        }

        public ushort AttackSpeed { get; set; }
        public ushort BlastRate { get; set; }
        public ushort AttackDelay { get; set; }
        public ushort SwingTime { get; set; }
        public ushort HitTime { get; set; }
        public ushort Range { get; set; }
        public HitType HitType { get; set; }
        public SkillAbState AbState { get; set; }

        /// <summary>A plain swing: no skill, or the skill is a usual attack.</summary>
        public bool IsAutoAttack => ActiveSkill == null || ActiveSkill.UsualAttack != 0;
    }
}
