/*
 * Holds one mini house's settings as plain settable properties: its handle and item, keep time, HP
 * and SP ticks and recovery amounts, cast time and slot count.
 */
using REDLib.GameObjects.Items;

namespace REDLib.MiniHouse
{
    /// <summary>A mini house (booth tent) as MiniHouse.shn describes it.</summary>
    public class MiniHouse
    {
        public ushort Handle { get; set; }
        public Item Item { get; set; }
        public int KeepTimeHour { get; set; }
        public int HPTick { get; set; }
        public int SPTick { get; set; }
        public ushort HPRecoveryAmount { get; set; }
        public ushort SPRecoveryAmount { get; set; }
        public int CastTime { get; set; }
        public byte SlotCount { get; set; }
    }
}
