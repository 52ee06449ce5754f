namespace REDLib.Networking.Messages.Structures.MiniHouse
{
    /// <summary>The character's active mini house changed.</summary>
    public class PROTO_NC_MINIHOUSE_ACTIV_ACK : NetworkMessage
    {
        public PROTO_NC_MINIHOUSE_ACTIV_ACK() : base(NETCOMMAND.NC_MINIHOUSE_ACTIV_ACK) { }
    }
}
