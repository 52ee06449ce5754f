namespace REDLib.Networking.Messages.Structures.Misc
{
    /// <summary>Asks the client to show it is still there; it answers with NC_MISC_HEARTBEAT_ACK.</summary>
    public class PROTO_NC_MISC_HEARTBEAT_REQ : NetworkMessage
    {
        public PROTO_NC_MISC_HEARTBEAT_REQ() : base(NETCOMMAND.NC_MISC_HEARTBEAT_REQ) { }
    }

    /// <summary>Shows a countdown: whether to show it, and the time left.</summary>
    public class PROTO_NC_MISC_RESTMINUTE_CMD : NetworkMessage
    {
        public PROTO_NC_MISC_RESTMINUTE_CMD() : base(NETCOMMAND.NC_MISC_RESTMINUTE_CMD) { }

        public PROTO_NC_MISC_RESTMINUTE_CMD(byte display, ushort restTime) : this()
        {
            Write(display);
            Write(restTime);
        }
    }
}
