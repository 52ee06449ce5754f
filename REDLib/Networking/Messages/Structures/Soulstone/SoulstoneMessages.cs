/*
 * Builds the soul stone answers: the stone count after buying HP or SP stones, buy and use
 * failures with an error code, use successes with no payload, and notices that a given character
 * used a stone. Each class has an empty parameterless constructor that the constructors taking
 * values chain to before writing their fields.
 */
using REDLib.GameObjects.Characters;

namespace REDLib.Networking.Messages.Structures.Soulstone
{
    /// <summary>HP stones bought: how many the character has now.</summary>
    public class PROTO_NC_SOULSTONE_HP_BUY_ACK : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_HP_BUY_ACK() : base(NETCOMMAND.NC_SOULSTONE_HP_BUY_ACK) { }

        public PROTO_NC_SOULSTONE_HP_BUY_ACK(int stones) : this()
        {
            // The stone count goes out as unsigned 16 bits, so counts above 65535 keep only their
            // low bits.
            Write((ushort)stones);
        }
    }

    /// <summary>SP stones bought: how many the character has now.</summary>
    public class PROTO_NC_SOULSTONE_SP_BUY_ACK : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_SP_BUY_ACK() : base(NETCOMMAND.NC_SOULSTONE_SP_BUY_ACK) { }

        public PROTO_NC_SOULSTONE_SP_BUY_ACK(int stones) : this()
        {
            Write((ushort)stones);
        }
    }

    public class PROTO_NC_SOULSTONE_BUYFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_BUYFAIL_ACK() : base(NETCOMMAND.NC_SOULSTONE_BUYFAIL_ACK) { }

        /// <summary>
        /// The payload is the error code alone.
        /// </summary>
        public PROTO_NC_SOULSTONE_BUYFAIL_ACK(ushort error) : this()
        {
            Write(error);
        }
    }

    public class PROTO_NC_SOULSTONE_USEFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_USEFAIL_ACK() : base(NETCOMMAND.NC_SOULSTONE_USEFAIL_ACK) { }

        public PROTO_NC_SOULSTONE_USEFAIL_ACK(ushort error) : this()
        {
            Write(error);
        }
    }

    public class PROTO_NC_SOULSTONE_HP_USESUC_ACK : NetworkMessage
    {
        /// <summary>
        /// A success carries no payload; the command alone is the answer.
        /// </summary>
        public PROTO_NC_SOULSTONE_HP_USESUC_ACK() : base(NETCOMMAND.NC_SOULSTONE_HP_USESUC_ACK) { }
    }

    public class PROTO_NC_SOULSTONE_SP_USESUC_ACK : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_SP_USESUC_ACK() : base(NETCOMMAND.NC_SOULSTONE_SP_USESUC_ACK) { }
    }

    /// <summary>Someone used an HP stone: their handle.</summary>
    public class PROTO_NC_SOULSTONE_HP_SOMEONEUSE_CMD : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_HP_SOMEONEUSE_CMD() : base(NETCOMMAND.NC_SOULSTONE_HP_SOMEONEUSE_CMD) { }

        public PROTO_NC_SOULSTONE_HP_SOMEONEUSE_CMD(Character character) : this()
        {
            // The character must not be null; only the low 16 bits of its handle are sent.
            Write((ushort)character.Handle);
        }
    }

    /// <summary>Someone used an SP stone: their handle.</summary>
    public class PROTO_NC_SOULSTONE_SP_SOMEONEUSE_CMD : NetworkMessage
    {
        public PROTO_NC_SOULSTONE_SP_SOMEONEUSE_CMD() : base(NETCOMMAND.NC_SOULSTONE_SP_SOMEONEUSE_CMD) { }

        public PROTO_NC_SOULSTONE_SP_SOMEONEUSE_CMD(Character character) : this()
        {
            Write((ushort)character.Handle);
        }
    }
}
