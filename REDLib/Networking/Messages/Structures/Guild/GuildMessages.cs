namespace REDLib.Networking.Messages.Structures.Guild
{
    public class PROTO_NC_GUILD_TOURNAMENT_STARTMSG_CMD : NetworkMessage
    {
        /// <summary>The guild tournament starting in the given number of minutes.</summary>
        public PROTO_NC_GUILD_TOURNAMENT_STARTMSG_CMD(byte minutes) : base(NETCOMMAND.NC_GUILD_TOURNAMENT_STARTMSG_CMD)
        {
            Write(minutes);
        }
    }
}
