using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Items;
using REDLib.Mathematics;

namespace REDLib.Skills
{
    /// <summary>A cast skill (or used item) waiting for its blast time, then the targets it hit and what it did to them.</summary>
    public class SkillBlast
    {
        public ActiveSkillInstance Skill { get; set; }
        public long TimeCasted { get; set; }
        public long BlastTime { get; set; }
        public ushort SkillIndex { get; set; }
        public GameObject Caster { get; set; }
        public GameObject Target { get; set; }
        public Vector2 TargetLocation { get; set; }
        public ItemInstance UseItem { get; set; }
        public SkillEffect Effect { get; set; }
        public MagicField MagicField { get; set; }
        public FastList<GameObject> Targets { get; set; } = new FastList<GameObject>();
        public FastList<SkillResult> Results { get; } = new FastList<SkillResult>();
    }
}
