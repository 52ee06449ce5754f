namespace REDLib.Networking.Messages.Structures.Log
{
    /// <summary>The head every game log record starts with: what happened, to whom, and where.</summary>
    internal static class GameLogHead
    {
        /// <summary>
        /// Field order is the record layout: the type as 4 bytes, the character number, the map,
        /// the truncated x and y, then the direction byte.
        /// </summary>
        public static void Write(NetworkMessage message, GameLogType type, int charNo, string mapIndx, double x, double y, byte direction)
        {
            // The type is always written as a 4-byte int, whatever the enum's underlying type is.
            message.Write((int)type);
            message.Write(charNo);
            message.Write(mapIndx, Constants.IDENTIFIER_LENGTH);
            // Positions are truncated toward zero; 10.7 is logged as 10.
            message.Write((int)x);
            message.Write((int)y);
            message.Write(direction);
        }
    }

    /// <summary>A game log record with a target, two items and an amount (trades with NPCs, splits, ...).</summary>
    public class PROTO_NC_LOG_GAME_DATA_TYPE_0 : NetworkMessage
    {
        public PROTO_NC_LOG_GAME_DATA_TYPE_0() : base(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_0) { }

        public PROTO_NC_LOG_GAME_DATA_TYPE_0(GameLogType type, int charNo, string mapIndx, double x, double y, byte direction,
            int targetNo, int targetItemID, long itemKey, int itemID, int lot, int value, long amount) : this()
        {
            // The head always comes first; the type-specific fields follow in this exact order.
            GameLogHead.Write(this, type, charNo, mapIndx, x, y, direction);
            Write(targetNo);
            Write(targetItemID);
            Write(itemKey);
            Write(itemID);
            Write(lot);
            Write(value);
            Write(amount);
        }
    }

    /// <summary>A game log record of a character at a place (login, logout).</summary>
    public class PROTO_NC_LOG_GAME_DATA_TYPE_1 : NetworkMessage
    {
        public PROTO_NC_LOG_GAME_DATA_TYPE_1() : base(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_1) { }

        public PROTO_NC_LOG_GAME_DATA_TYPE_1(GameLogType type, int charNo, string mapIndx, double x, double y, byte direction) : this()
        {
            // This record type carries nothing beyond the head.
            GameLogHead.Write(this, type, charNo, mapIndx, x, y, direction);
        }
    }

    /// <summary>A game log record of one item (its key, kind and lot), such as an item used.</summary>
    public class PROTO_NC_LOG_GAME_DATA_TYPE_9 : NetworkMessage
    {
        public PROTO_NC_LOG_GAME_DATA_TYPE_9() : base(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_9) { }

        public PROTO_NC_LOG_GAME_DATA_TYPE_9(GameLogType type, int charNo, string mapIndx, double x, double y, byte direction,
            long itemKey, int itemID, int lot) : this()
        {
            GameLogHead.Write(this, type, charNo, mapIndx, x, y, direction);
            Write(itemKey);
            Write(itemID);
            Write(lot);
        }
    }
}
