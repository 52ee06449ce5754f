namespace REDLib.GameObjects
{
    /// <summary>An object leaving the map: the clients that saw it drop it.</summary>
    public class PROTO_NC_MAP_LOGOUT_CMD : REDLib.Networking.Messages.NetworkMessage
    {
        public PROTO_NC_MAP_LOGOUT_CMD(GameObject obj) : base(REDLib.Networking.Messages.NETCOMMAND.NC_MAP_LOGOUT_CMD)
        {
            Write((ushort)obj.Handle);
        }
    }
}
