using REDLib.GameObjects;

namespace REDLib.Skills
{
    /// <summary>What a skill did to one target: damage or heal, how much, and the HP left.</summary>
    public class SkillResult
    {
        public SkillResult(GameObject target)
        {
            Target = target;
        }

        public GameObject Target { get; set; }
        public ActiveSkillInstance Skill { get; set; }

        public bool IsDamage { get; set; }
        public bool IsHeal { get; set; }
        public bool IsCritical { get; set; }
        public bool IsMiss { get; set; }
        public bool IsShieldBlock { get; set; }
        public bool IsEnchant { get; set; }
        public bool IsResist { get; set; }

        public int HPChange { get; set; }
        public int RestHP { get; set; }
    }
}
