/*
 * Passes the client's character requests to CharacterLogic: raising or lowering a free stat point,
 * where one byte picks the stat, and getting ready for logout or calling it off.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class CharHandlers
    {
        [MessageHandler(NETCOMMAND.NC_CHAR_STAT_INCPOINT_REQ)]
        public static void NC_CHAR_STAT_INCPOINT_REQ(NetworkMessage Msg)
        {
            // One byte picks which stat gains the point; lowering below reads it the same way.
            CharacterLogic.IncreaseFreeStat(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_CHAR_STAT_DECPOINT_REQ)]
        public static void NC_CHAR_STAT_DECPOINT_REQ(NetworkMessage Msg)
        {
            CharacterLogic.DecreaseFreeStat(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_CHAR_LOGOUTREADY_CMD)]
        public static void NC_CHAR_LOGOUTREADY_CMD(NetworkMessage Msg)
        {
            CharacterLogic.PrepareLogout(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_CHAR_LOGOUTCANCEL_CMD)]
        public static void NC_CHAR_LOGOUTCANCEL_CMD(NetworkMessage Msg)
        {
            CharacterLogic.CancelLogout(Msg.Client.Character);
        }
    }
}
