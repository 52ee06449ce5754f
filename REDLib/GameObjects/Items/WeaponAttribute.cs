using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>A weapon type's attack attributes (WeaponAttrib.shn): hit timings of one swing.</summary>
    public class WeaponAttribute
    {
        public WeaponType WeaponType { get; set; }
        public ushort UsableDegree { get; set; }
        public bool IsUsableInMoving { get; set; }
        public FastList<short> HitRate { get; } = new FastList<short>();
    }
}
