using REDLib.Collections;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;

namespace REDLib.World
{
    /// <summary>A MobRegenGroup row of a map's MobRegen/*.txt: the area its regens spawn mobs in.</summary>
    public class MobRegenGroup
    {
        public string IndxName { get; set; }
        public string MapIndx { get; set; }
        public bool IsFamily { get; set; }
        public Vector2 Center { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int RangeDegree { get; set; }
        public int Range { get; set; }
        public byte Degree { get; set; }
        public RegenRegion RegenRegion { get; set; }
        public FastList<MobRegen> Regens { get; } = new FastList<MobRegen>();
    }
}
