using REDLib.GameObjects.Items;

namespace REDLib.Networking.Messages.Structures.Trade
{
    /// <summary>
    /// An item as the client's item packets carry it: the size of what follows, then the item's ID and lot
    /// (after its cell, where the message gives one).
    /// </summary>
    internal static class ItemPacket
    {
        /// <summary>
        /// Size byte sent ahead of the item info; the form with a cell adds 2 for its ushort cell.
        /// </summary>
        private const byte InfoSize = 3;

        public static void WriteInfo(NetworkMessage message, ItemInstance item)
        {
            message.Write(InfoSize);
            message.Write(item.Item.ID);
            message.Write(item.Lot);
        }

        public static void WriteWithCell(NetworkMessage message, ItemInstance item, int inventoryType)
        {
            message.Write((byte)(InfoSize + 2));
            // The inventory type fills the upper 6 bits and the inventory number the lower 10
            // (0-1023). Type 9, number 5 gives 9 << 10 | 5 = 9221.
            message.Write((ushort)((inventoryType << 10) | (item.InventoryNo & 0x3FF)));
            message.Write(item.Item.ID);
            message.Write(item.Lot);
        }
    }

    /// <summary>A trade proposal was refused (one side cannot trade now).</summary>
    public class PROTO_NC_TRADE_PROPOSENO_ACK : NetworkMessage
    {
        public PROTO_NC_TRADE_PROPOSENO_ACK() : base(NETCOMMAND.NC_TRADE_PROPOSENO_ACK) { }
    }

    /// <summary>An item could not be put on the trade board.</summary>
    public class PROTO_NC_TRADE_UPBOARDFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_TRADE_UPBOARDFAIL_ACK() : base(NETCOMMAND.NC_TRADE_UPBOARDFAIL_ACK) { }
    }

    /// <summary>The other trader put an item on their board: the board slot and the item.</summary>
    public class PROTO_NC_TRADE_OPPOSITUPBOARD_CMD : NetworkMessage
    {
        public PROTO_NC_TRADE_OPPOSITUPBOARD_CMD() : base(NETCOMMAND.NC_TRADE_OPPOSITUPBOARD_CMD) { }

        public PROTO_NC_TRADE_OPPOSITUPBOARD_CMD(byte boardSlot, ItemInstance item) : this()
        {
            // The board slot comes before the sized item info.
            Write(boardSlot);
            ItemPacket.WriteInfo(this, item);
        }
    }
}
