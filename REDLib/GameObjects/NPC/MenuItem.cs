namespace REDLib.GameObjects.NPC
{
    /// <summary>An item an NPC sells, at its slot in the shop table.</summary>
    public class MenuItem
    {
        public ushort ID { get; set; }
        public byte InventoryNo { get; set; }
    }
}
