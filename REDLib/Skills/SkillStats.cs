using REDLib.GameObjects;

namespace REDLib.Skills
{
    /// <summary>A skill's parameters: the object ones plus its damage rates in thousandths of the caster's (ActiveSkill.shn).</summary>
    public class SkillStats : GameObjectStats
    {
        public int BaseMinDmgRate { get; set; }
        public int BaseMaxDmgRate { get; set; }
        public int BaseMinMDmgRate { get; set; }
        public int BaseMaxMDmgRate { get; set; }
    }
}
