using REDLib.GameObjects;

namespace REDLib.Skills
{
    /// <summary>An area a skill leaves on the ground: it works every Tick ms on what stands within Radius, for KeepTime ms from AddTime.</summary>
    public class MagicField : GameObject
    {
        public MagicField() : base(GameObjectType.Magicfield)
        {
        }

        public GameObject Caster { get; set; }
        public ActiveSkillInstance Skill { get; set; }
        public SkillBlast Blast { get; set; }
        public ushort Index { get; set; }
        public int Radius { get; set; }
        public long Tick { get; set; }
        public long KeepTime { get; set; }
        public long LastTick { get; set; }
        public long AddTime { get; set; }
    }
}
