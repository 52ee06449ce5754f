/*
 * Passes the two holy promise reward requests, getting the reward and withdrawing it, to
 * CharacterLogic for the sender's character. Neither message has any field read here.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class HolyPromiseHandlers
    {
        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_GET_CEN_REWARD_REQ)]
        public static void NC_HOLY_PROMISE_GET_CEN_REWARD_REQ(NetworkMessage Msg)
        {
            CharacterLogic.GetHolyPromiseReward(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_REQ)]
        public static void NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_REQ(NetworkMessage Msg)
        {
            CharacterLogic.WithdrawHolyPromiseReward(Msg.Client.Character);
        }
    }
}
