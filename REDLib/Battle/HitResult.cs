using REDLib.GameObjects;
using REDLib.Skills;

namespace REDLib.Battle
{
    /// <summary>One attack that landed (or not): who hit whom, with what skill, and how (AttackType flags).</summary>
    public class HitResult
    {
        public GameObject Attacker { get; set; }
        public GameObject Defender { get; set; }
        public ActiveSkillInstance Skill { get; set; }
        public AttackType AttackType { get; set; }
    }
}
