namespace REDLib.Networking.Messages.Structures.Party
{
    /// <summary>A party member's HP, SP and LP: the member's number, name, and current points.</summary>
    public class PROTO_NC_PARTY_MEMBERINFORM_CMD : NetworkMessage
    {
        public PROTO_NC_PARTY_MEMBERINFORM_CMD() : base(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD) { }

        public PROTO_NC_PARTY_MEMBERINFORM_CMD(byte memberNo, PartyMember member) : this()
        {
            Write(memberNo);
            Write(member.Name, Constants.NAME_LENGTH);
            // Points go out as unsigned; a negative value wraps, so -1 would arrive as 4294967295.
            Write((uint)member.CurrentHP);
            Write((uint)member.CurrentSP);
            Write((uint)member.CurrentLP);
        }
    }

    /// <summary>A party member's class, level and maximum points; the last byte tells whether the level just rose.</summary>
    public class PROTO_NC_PARTY_MEMBERCLASS_CMD : NetworkMessage
    {
        public PROTO_NC_PARTY_MEMBERCLASS_CMD() : base(NETCOMMAND.NC_PARTY_MEMBERCLASS_CMD) { }

        public PROTO_NC_PARTY_MEMBERCLASS_CMD(byte memberNo, PartyMember member, bool isLevelUp = false) : this()
        {
            Write(memberNo);
            Write(member.Name, Constants.NAME_LENGTH);
            Write((byte)member.Class);
            Write(member.Level);
            Write((uint)member.CurrentMaxHP);
            Write((uint)member.CurrentMaxSP);
            Write((uint)member.CurrentMaxLP);
            // Defaults to false, so a plain refresh of class and maximum points does not count as
            // a level-up.
            Write(isLevelUp);
        }
    }

    /// <summary>Where a party member stands.</summary>
    public class PROTO_NC_PARTY_MEMBERLOCATION_CMD : NetworkMessage
    {
        public PROTO_NC_PARTY_MEMBERLOCATION_CMD() : base(NETCOMMAND.NC_PARTY_MEMBERLOCATION_CMD) { }

        public PROTO_NC_PARTY_MEMBERLOCATION_CMD(byte memberNo, PartyMember member) : this()
        {
            Write(memberNo);
            Write(member.Name, Constants.NAME_LENGTH);
            // A member with no known position is sent at 0, 0.
            Write((int)(member.Position?.X ?? 0));
            Write((int)(member.Position?.Y ?? 0));
        }
    }

    /// <summary>A party member left the map.</summary>
    public class PROTO_NC_PARTY_MEMBERMAPOUT : NetworkMessage
    {
        public PROTO_NC_PARTY_MEMBERMAPOUT() : base(NETCOMMAND.NC_PARTY_MEMBERMAPOUT) { }

        public PROTO_NC_PARTY_MEMBERMAPOUT(PartyMember member) : this()
        {
            Write(member.Name, Constants.NAME_LENGTH);
        }
    }

    /// <summary>A party member appeared on the map: its handle and name.</summary>
    public class PROTO_NC_PARTY_SPAWN_INFO_CMD : NetworkMessage
    {
        public PROTO_NC_PARTY_SPAWN_INFO_CMD() : base(NETCOMMAND.NC_PARTY_SPAWN_INFO_CMD) { }

        public PROTO_NC_PARTY_SPAWN_INFO_CMD(PartyMember member) : this()
        {
            // A member without a character in this zone is sent with handle 65535.
            Write(member.Character == null ? ushort.MaxValue : (ushort)member.Character.Handle);
            Write(member.Name, Constants.NAME_LENGTH);
        }
    }

    /// <summary>The answer to a party invitation: the invited character's name and the result.</summary>
    public class PROTO_NC_PARTY_INVITE_ACK : NetworkMessage
    {
        public PROTO_NC_PARTY_INVITE_ACK() : base(NETCOMMAND.NC_PARTY_INVITE_ACK) { }

        public PROTO_NC_PARTY_INVITE_ACK(string name, int result) : this()
        {
            Write(name, Constants.NAME_LENGTH);
            // Only the low 16 bits of the result are sent.
            Write((ushort)result);
        }
    }
}
