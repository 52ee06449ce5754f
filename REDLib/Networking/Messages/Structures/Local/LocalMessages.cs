using System;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using REDLib.Networking.Messages.Structures.Item;

namespace REDLib.Networking.Messages.Structures.Local
{
    /// <summary>Sizes of the fixed strings in the server-to-server messages.</summary>
    internal static class LocalLength
    {
        public const int Name = Constants.NAME_LENGTH;
        public const int MapName = Constants.IDENTIFIER_LENGTH;
        /// <summary>
        /// A fixed 16-byte string field; both zone registration messages use it for the listen
        /// address.
        /// </summary>
        public const int Address = 16;

        /// <summary>The payload of a message, without its command.</summary>
        public static byte[] PayloadOf(NetworkMessage message)
        {
            // Disposes the message it is given, so the caller must not send or reuse it after this
            // call.
            using (message)
            {
                // The body starts with the 2-byte command; only the bytes after it are kept.
                byte[] body = message.GetBody();
                // A body shorter than two bytes gives a negative size here, and the array creation
                // throws.
                var payload = new byte[body.Length - 2];
                Buffer.BlockCopy(body, 2, payload, 0, payload.Length);
                return payload;
            }
        }
    }

    /// <summary>Asks the world manager to register this zone: zone number, listen address, listen port.</summary>
    public class PROTO_NC_LOCAL_REGISTERZONE_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_REGISTERZONE_REQ() : base(NETCOMMAND.NC_LOCAL_REGISTERZONE_REQ) { }

        public PROTO_NC_LOCAL_REGISTERZONE_REQ(byte zoneNo, string address, int port) : this()
        {
            // Zone number, then address, then port. PROTO_NC_LOCAL_REGISTEROTHERZONE_CMD writes
            // the same order, so the two bodies match apart from the command.
            Write(zoneNo);
            Write(address, LocalLength.Address);
            Write(port);
        }
    }

    /// <summary>Tells another zone about this zone (read by NC_LOCAL_REGISTEROTHERZONE_CMD's handler).</summary>
    public class PROTO_NC_LOCAL_REGISTEROTHERZONE_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_REGISTEROTHERZONE_CMD() : base(NETCOMMAND.NC_LOCAL_REGISTEROTHERZONE_CMD) { }

        public PROTO_NC_LOCAL_REGISTEROTHERZONE_CMD(byte zoneNo, string address, int port) : this()
        {
            Write(zoneNo);
            Write(address, LocalLength.Address);
            Write(port);
        }
    }

    /// <summary>
    /// Tells about a character's new level: its name, then the level.
    /// </summary>
    public class PROTO_NC_LOCAL_CHAR_LEVELUP_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_CHAR_LEVELUP_CMD() : base(NETCOMMAND.NC_LOCAL_CHAR_LEVELUP_CMD) { }

        public PROTO_NC_LOCAL_CHAR_LEVELUP_CMD(string name, int level) : this()
        {
            Write(name, LocalLength.Name);
            // The level goes out as one byte, so only its low 8 bits are kept; 256 would arrive as
            // 0.
            Write((byte)level);
        }
    }

    /// <summary>Tells the world manager that a character's link to this zone ended: its handle and map.</summary>
    public class PROTO_NC_LOCAL_ENDLINK_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_ENDLINK_REQ() : base(NETCOMMAND.NC_LOCAL_ENDLINK_REQ) { }

        public PROTO_NC_LOCAL_ENDLINK_REQ(int handle, string mapIndx) : this()
        {
            // Only the low 16 bits of the handle are sent.
            Write((ushort)handle);
            Write(mapIndx, LocalLength.MapName);
        }
    }

    /// <summary>Asks the world manager to link a character to a map and location.</summary>
    public class PROTO_NC_LOCAL_MAP_LINK_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_MAP_LINK_REQ() : base(NETCOMMAND.NC_LOCAL_MAP_LINK_REQ) { }

        public PROTO_NC_LOCAL_MAP_LINK_REQ(string name, string mapIndx, int x, int y, int direction) : this()
        {
            Write(name, LocalLength.Name);
            Write(mapIndx, LocalLength.MapName);
            Write(x);
            Write(y);
            Write(direction);
        }
    }

    /// <summary>
    /// Carries only the notice ID.
    /// </summary>
    public class PROTO_NC_LOCAL_MOB_KILL_ANNOUNCE_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_MOB_KILL_ANNOUNCE_CMD() : base(NETCOMMAND.NC_LOCAL_MOB_KILL_ANNOUNCE_CMD) { }

        public PROTO_NC_LOCAL_MOB_KILL_ANNOUNCE_CMD(ushort noticeID) : this()
        {
            Write(noticeID);
        }
    }

    /// <summary>
    /// A character's name, then the cen as an 8-byte value.
    /// </summary>
    public class PROTO_NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD() : base(NETCOMMAND.NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD) { }

        public PROTO_NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD(string name, long cen) : this()
        {
            Write(name, LocalLength.Name);
            Write(cen);
        }
    }

    /// <summary>Asks the other zones where a character is: the asker's name, then the name looked for.</summary>
    public class PROTO_NC_LOCAL_PLAYERFIND_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_PLAYERFIND_REQ() : base(NETCOMMAND.NC_LOCAL_PLAYERFIND_REQ) { }

        public PROTO_NC_LOCAL_PLAYERFIND_REQ(string senderName, string playerName) : this()
        {
            Write(senderName, LocalLength.Name);
            Write(playerName, LocalLength.Name);
        }
    }

    /// <summary>Answers NC_LOCAL_PLAYERFIND_REQ: found, the asker, the name looked for, and its map and location.</summary>
    public class PROTO_NC_LOCAL_PLAYERFIND_ACK : NetworkMessage
    {
        public PROTO_NC_LOCAL_PLAYERFIND_ACK() : base(NETCOMMAND.NC_LOCAL_PLAYERFIND_ACK) { }

        public PROTO_NC_LOCAL_PLAYERFIND_ACK(bool isFound, string senderName, string playerName, string mapIndx, double x, double y) : this()
        {
            Write(isFound);
            Write(senderName, LocalLength.Name);
            Write(playerName, LocalLength.Name);
            Write(mapIndx, LocalLength.MapName);
            // Coordinates are truncated toward zero, so 12.9 is sent as 12 and -0.5 as 0.
            Write((int)x);
            Write((int)y);
        }
    }

    /// <summary>Asks the other zones to send a character to the summoner: the summoner, the summoned, and where to.</summary>
    public class PROTO_NC_LOCAL_PLAYERSUMMON_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_PLAYERSUMMON_REQ() : base(NETCOMMAND.NC_LOCAL_PLAYERSUMMON_REQ) { }

        public PROTO_NC_LOCAL_PLAYERSUMMON_REQ(string playerName, Character summoner) : this()
        {
            // The summoner's name comes first, as the asker's name does in
            // PROTO_NC_LOCAL_PLAYERFIND_REQ. The map and position that follow are the summoner's,
            // since that is where the summoned character is sent.
            Write(summoner.Name, LocalLength.Name);
            Write(playerName, LocalLength.Name);
            Write(summoner.Position.Map.Map.IndxName, LocalLength.MapName);
            Write((int)summoner.Position.X);
            Write((int)summoner.Position.Y);
        }
    }

    /// <summary>
    /// Summoner, summoned, then the found flag; unlike PROTO_NC_LOCAL_PLAYERFIND_ACK, the flag
    /// comes last here.
    /// </summary>
    public class PROTO_NC_LOCAL_PLAYERSUMMON_ACK : NetworkMessage
    {
        public PROTO_NC_LOCAL_PLAYERSUMMON_ACK() : base(NETCOMMAND.NC_LOCAL_PLAYERSUMMON_ACK) { }

        public PROTO_NC_LOCAL_PLAYERSUMMON_ACK(string senderName, string playerName, bool isFound) : this()
        {
            Write(senderName, LocalLength.Name);
            Write(playerName, LocalLength.Name);
            Write(isFound);
        }
    }

    /// <summary>A guild storage cell changed: the guild, then the body of the NC_ITEM_CELLCHANGE_CMD its members get.</summary>
    public class PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD() : base(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD) { }

        public PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(int guildNo, byte exchangeCell, ItemState exchangeState, byte locationCell, ItemState locationState, ItemInstance item) : this()
        {
            Write(guildNo);
            // The inner message is built only for its layout. PayloadOf disposes it and drops its
            // command, so only its fields follow the guild number.
            Write(LocalLength.PayloadOf(new PROTO_NC_ITEM_CELLCHANGE_CMD(exchangeCell, exchangeState, locationCell, locationState, item)));
        }
    }

    /// <summary>Something was put into a guild storage: the guild, then the deposit notice its members get.</summary>
    public class PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT : NetworkMessage
    {
        public PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT() : base(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT) { }

        public PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(int guildNo, byte type, string name, ushort itemID, byte slot, long amount, long money) : this()
        {
            Write(guildNo);
            // Deposit and withdrawal share this body; only the command tells them apart.
            GuildStorageNotice.Write(this, type, name, itemID, slot, amount, money);
        }
    }

    /// <summary>Something was taken from a guild storage: the guild, then the withdrawal notice its members get.</summary>
    public class PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW : NetworkMessage
    {
        public PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW() : base(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW) { }

        public PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(int guildNo, byte type, string name, ushort itemID, byte slot, long amount, long money) : this()
        {
            Write(guildNo);
            GuildStorageNotice.Write(this, type, name, itemID, slot, amount, money);
        }
    }
}
