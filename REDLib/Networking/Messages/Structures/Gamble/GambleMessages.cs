namespace REDLib.Networking.Messages.Structures.Gamble
{
    /// <summary>The character's gamble coins changed: how many it has now.</summary>
    public class PROTO_NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD() : base(NETCOMMAND.NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD) { }

        public PROTO_NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD(long coins) : this()
        {
            Write((ulong)coins);
        }
    }
}
