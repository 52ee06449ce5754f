using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;

namespace REDLib.MiniHouse
{
    /// <summary>One entry of a booth: the offered (or wanted) item, its booth slot and unit price.</summary>
    public class BoothItem
    {
        /// <summary>Reads one item of NC_BOOTH_OPEN_REQ (NetworkMessage.Construct): the inventory cell and the unit price; the booth slot is that cell.</summary>
        public BoothItem(NetworkMessage msg)
        {
            InventorySlot = msg.ReadByte();
            UnitCost = msg.ReadInt64();
            BoothSlot = InventorySlot;
        }

        public byte BoothSlot { get; set; }
        public byte InventorySlot { get; set; }
        public ItemInstance Item { get; set; }
        public int TotalLot { get; set; }
        public long UnitCost { get; set; }
    }
}
