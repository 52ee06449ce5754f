namespace REDLib.GameObjects.Items
{
    /// <summary>A gem set in an equip's socket: the gem item, the socket index and the uses it has left.</summary>
    public class Socket
    {
        public Socket(ushort id, byte index, byte restCount, Item item)
        {
            ID = id;
            Index = index;
            RestCount = restCount;
            Item = item;
        }

        public ushort ID { get; set; }
        public byte Index { get; set; }
        public byte RestCount { get; set; }
        public Item Item { get; set; }
    }
}
