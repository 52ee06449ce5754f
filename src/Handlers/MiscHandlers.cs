/*
 * Handles two acknowledgements from the client: the seed reply sets the connection's encryption
 * table index, and the heartbeat reply sets LastPing to the current Time.Milliseconds value.
 */
using REDLib.Networking.Messages;
using REDLib;
using REDLib.Platform;

namespace ZoneServer.Handlers
{
    public static class MiscHandlers
    {
        #region ACK
        [MessageHandler(NETCOMMAND.NC_MISC_SEED_ACK)]
        public static void NC_MISC_SEED_ACK(NetworkMessage Msg)
        {
            ushort seed = Msg.ReadUInt16();
            Msg.Client.SetEncryptionTableIndex(seed);
        }

        [MessageHandler(NETCOMMAND.NC_MISC_HEARTBEAT_ACK)]
        public static void NC_MISC_HEARTBEAT_ACK(NetworkMessage Msg)
        {
            Msg.Client.LastPing = Time.Milliseconds();
        }
        #endregion
    }
}
