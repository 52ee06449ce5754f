using REDLib;
using REDLib.Collections;
using REDLib.MiniHouse;
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    /// <summary>
    /// Booth message handlers. Each reads its payload fields in wire order, so reads must stay in
    /// this order, and then hands off to MiniHouseLogic.
    /// </summary>
    public static class BoothHandlers
    {
        [MessageHandler(NETCOMMAND.NC_BOOTH_OPEN_REQ)]
        public static void NC_BOOTH_OPEN_REQ(NetworkMessage msg)
        {
            // Read declaration data
            string boothDescription = msg.ReadString(30);
            // This byte packs two values: bit 0 is the booth type and the upper seven bits are the
            // item count.
            byte itemsAndMode = msg.ReadByte();

            // Read items list
            FastList<BoothItem> items = new FastList<BoothItem>();

            // The item count is itemsAndMode >> 1, so 0x07 gives 3 items with booth type 1, and
            // 0xFF gives at most 127. A count of zero leaves the list empty.
            for(int i = itemsAndMode >> 1; i > 0; i--)
            {
                // Item records follow one after another and must all be read before the logic
                // call.
                items.Add(msg.Construct<BoothItem>());
            }

            // Proceed to execute under the logic layer
            MiniHouseLogic.OpenBooth(msg.Client.Character, (BoothType)(itemsAndMode & 1), boothDescription, items);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_ENTRY_REQ)]
        public static void NC_BOOTH_ENTRY_REQ(NetworkMessage msg)
        {
            // Read client ID
            ushort clientID = msg.ReadUInt16();

            // Proceed to execute under the logic layer
            MiniHouseLogic.EnterBooth(msg.Client.Character, clientID);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_REFRESH_REQ)]
        public static void NC_BOOTH_REFRESH_REQ(NetworkMessage msg)
        {
            // Read client ID
            ushort clientID = msg.ReadUInt16();

            // Proceed to execute under the logic layer
            MiniHouseLogic.Refresh(msg.Client.Character, clientID);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_ITEMTRADE_REQ)]
        public static void NC_BOOTH_ITEMTRADE_REQ(NetworkMessage msg)
        {
            // Read booth client ID
            ushort clientID = msg.ReadUInt16();

            // Read trade information
            byte invenSlot = msg.ReadByte();
            // The count is a 16-bit value, so it ranges from 0 to 65535.
            ushort count = msg.ReadUInt16();

            // Proceed to execute under the logic layer
            MiniHouseLogic.BoothTrade(msg.Client.Character, clientID, invenSlot, count);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_INTERIORSTART_REQ)]
        public static void NC_BOOTH_INTERIORSTART_REQ(NetworkMessage msg)
        {
            // Proceed to execute under the logic layer
            MiniHouseLogic.EditBooth(msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_CLOSE_REQ)]
        public static void NC_BOOTH_CLOSE_REQ(NetworkMessage msg)
        {
            // Proceed to execute under the logic layer
            MiniHouseLogic.CloseBooth(msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_REQ)]
        public static void NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_REQ(NetworkMessage msg)
        {
            // Read search data
            int filter = msg.ReadInt32();
            // The two flags are read in this order: my class only, then open request.
            bool myClassOnly = msg.ReadBoolean();
            bool isOpenRequest = msg.ReadBoolean();

            // Proceed to execute under the logic layer
            MiniHouseLogic.FindBooth(msg.Client.Character, (MarketSearch)filter, myClassOnly, isOpenRequest);
        }

        [MessageHandler(NETCOMMAND.NC_BOOTH_SEARCH_BOOTH_POSITION_REQ)]
        public static void NC_BOOTH_SEARCH_BOOTH_POSITION_REQ(NetworkMessage msg)
        {
            // Read search data
            msg.ReadInt32();
            // The leading Int32 is read only to move past it, so that the client ID is read from
            // the right offset.
            ushort clientID = msg.ReadUInt16();

            // Proceed to execute under the logic layer
            MiniHouseLogic.RequestPosition(msg.Client.Character, clientID);
        }
    }
}
