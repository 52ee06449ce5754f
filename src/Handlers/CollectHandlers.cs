/*
 * Passes card collection requests to CardLogic. Registering reads one byte; bookmarking and
 * claiming a reward each read two 16-bit values, passed in the order they arrive.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class CollectHandlers
    {
        [MessageHandler(NETCOMMAND.NC_COLLECT_CARDREGIST_REQ)]
        public static void NC_COLLECT_CARDREGIST_REQ(NetworkMessage Msg)
        {
            CardLogic.Register(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_COLLECT_BOOKMARK_REGIST_REQ)]
        public static void NC_COLLECT_BOOKMARK_REGIST_REQ(NetworkMessage Msg)
        {
            CardLogic.Favorite(Msg.Client.Character, Msg.ReadUInt16(), Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_COLLECT_REWARD_REQ)]
        public static void NC_COLLECT_REWARD_REQ(NetworkMessage Msg)
        {
            CardLogic.GetReward(Msg.Client.Character, Msg.ReadUInt16(), Msg.ReadUInt16());
        }
    }
}
