namespace REDLib.Networking.Messages.Structures.GuildAcademy
{
    /// <summary>
    /// The body of a guild storage deposit or withdrawal notice: the kind (1 an item, 2 money), who did it (20 bytes),
    /// the item ID (ushort.MaxValue for money), the storage slot, the amount moved, and the guild's money after it.
    /// </summary>
    public static class GuildStorageNotice
    {
        /// <summary>
        /// This field order is also the layout that the byte[] constructors copy unchecked.
        /// Changing it breaks notices relayed from other zones unless they change too.
        /// </summary>
        public static void Write(NetworkMessage message, byte type, string name, ushort itemID, byte slot, long amount, long money)
        {
            message.Write(type);
            // The name always takes NAME_LENGTH bytes, however long it is.
            message.Write(name, Constants.NAME_LENGTH);
            message.Write(itemID);
            message.Write(slot);
            // Amount and money are written as 8-byte signed values.
            message.Write(amount);
            message.Write(money);
        }
    }

    /// <summary>Tells a guild member that something was put into the guild storage.</summary>
    public class PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD : NetworkMessage
    {
        /// <summary>
        /// This gives a message with only its command, for the other constructors to fill.
        /// </summary>
        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD() : base(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD) { }

        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(byte type, string name, ushort itemID, byte slot, long amount, long money) : this()
        {
            GuildStorageNotice.Write(this, type, name, itemID, slot, amount, money);
        }

        /// <summary>A notice another zone sent on (NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT), already in this message's layout.</summary>
        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(byte[] body) : this()
        {
            // The body is appended as it came. Its length and layout are not checked here.
            Write(body);
        }
    }

    /// <summary>Tells a guild member that something was taken from the guild storage.</summary>
    public class PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD : NetworkMessage
    {
        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD() : base(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD) { }

        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(byte type, string name, ushort itemID, byte slot, long amount, long money) : this()
        {
            GuildStorageNotice.Write(this, type, name, itemID, slot, amount, money);
        }

        /// <summary>A notice another zone sent on (NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW), already in this message's layout.</summary>
        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(byte[] body) : this()
        {
            // Like the deposit notice, the relayed body is appended unchanged.
            Write(body);
        }
    }
}
