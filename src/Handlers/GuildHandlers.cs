/*
 * Passes requests for the guild academy reward storage to GuildLogic: opening it, putting money in
 * and taking money out.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class GuildHandlers
    {
        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_REQ)]
        public static void NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_REQ(NetworkMessage Msg)
        {
            GuildLogic.OpenStorage(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_REQ)]
        public static void NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_REQ(NetworkMessage Msg)
        {
            // The amount arrives as a signed 64-bit value; withdrawing below reads it the same
            // way.
            GuildLogic.DepositMoney(Msg.Client.Character, Msg.ReadInt64());
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_REQ)]
        public static void NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_REQ(NetworkMessage Msg)
        {
            GuildLogic.WithdrawMoney(Msg.Client.Character, Msg.ReadInt64());
        }
    }
}
