/*
 * Holds one mount kind's data, which MoverInstance objects refer to. A new instance starts with
 * Hunger.CreateHunger as its CurrentHP, or with 0 when Hunger is null.
 */
using REDLib.GameObjects.Items;

namespace REDLib.GameObjects.Movers
{
    /// <summary>A mount as MoverMain.shn / MoverHG.shn / MoverItem.shn describe it.</summary>
    public class Mover
    {
        public uint ID { get; set; }
        public string IndxName { get; set; }
        public int CastTime { get; set; }
        public int CoolTime { get; set; }
        public ushort RunSpeed { get; set; }
        public ushort WalkSpeed { get; set; }
        public ushort Duration { get; set; }
        public byte MaxCharSlot { get; set; }
        public MoverHunger Hunger { get; set; }
        public Item Item { get; set; }
    }
}
