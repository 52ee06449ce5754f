/*
 * Handles logout commands: a normal logout passes the client and its LogoutType to ClientLogic,
 * while the beauty shop command logs out only the character.
 */
using REDLib;
using REDLib.Networking.Messages;
using ZoneServer.Logic;
using ZoneServer.Services;

namespace ZoneServer.Handlers
{
    public static class UserHandlers
    {
        #region CMD - Client
        [MessageHandler(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD)]
        public static void NC_USER_NORMALLOGOUT_CMD(NetworkMessage Msg)
        {
            LogoutType type = (LogoutType)Msg.ReadByte();
            ClientLogic.Logout(Msg.Client, type);
        }

        [MessageHandler(NETCOMMAND.NC_USER_USE_BEAUTY_SHOP_CMD)]
        public static void NC_USER_USE_BEAUTY_SHOP_CMD(NetworkMessage msg)
        {
            // The null check makes the command do nothing when no character is attached to the
            // client.
            if (msg.Client.Character != null)
                CharacterLogic.Logout(msg.Client.Character);
        }
        #endregion
    }
}
