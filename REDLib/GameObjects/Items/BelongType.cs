/*
 * Plain binding flags for an item; each No flag is a separate bool, and PutOnBelonged is a byte
 * rather than a bool.
 */
namespace REDLib.GameObjects.Items
{
    /// <summary>Binding rules of an item (BelongTypeInfo.shn).</summary>
    public class BelongType
    {
        public int ID { get; set; }
        public byte PutOnBelonged { get; set; }
        public bool NoDrop { get; set; }
        public bool NoSell { get; set; }
        public bool NoStorage { get; set; }
        public bool NoTrade { get; set; }
        public bool NoDelete { get; set; }
    }
}
