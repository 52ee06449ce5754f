using REDLib.Collections;

namespace REDLib.GameObjects
{
    /// <summary>A row of Gather.shn: a kind of gathering and the item IDs of the tools it needs.</summary>
    public class Gather
    {
        public GatherType Type { get; set; }
        public FastList<ushort> Tools { get; } = new FastList<ushort>();
    }
}
