using REDLib.Collections;
using REDLib.GameObjects.Mobs;

namespace REDLib.World
{
    /// <summary>A map of MapInfo.shn served by this zone, with its field settings, block info and mob regens.</summary>
    public class Map
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public string Name { get; set; }
        public bool IsInside { get; set; }
        public int Sight { get; set; }
        public Field Field { get; set; }
        public BlockInfo BlockInfo { get; set; } = new BlockInfo();
        public FastList<MobRegen> MobRegens { get; set; } = new FastList<MobRegen>();
    }
}
