using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>UpgradeInfo.shn row: the stat bonus per upgrade level (1..12) and which stats it raises.</summary>
    public class ItemUpgradeGroup
    {
        public ushort ID { get; set; }
        public UpFactor UpFactor { get; set; }
        public FastDictionary<byte, short> Values { get; } = new FastDictionary<byte, short>();
    }
}
