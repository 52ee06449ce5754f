/*
 * Carries the client's trade steps to TradeLogic for the sender's character. These are proposing a
 * trade to the object with a 16-bit handle, accepting or refusing a proposal, and putting an item
 * on the board or taking it off by one byte. They also cover setting the money on offer, locking
 * the board, deciding and cancelling. The handlers only read the fields each step carries.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class TradeHandlers
    {
        [MessageHandler(NETCOMMAND.NC_TRADE_PROPOSE_REQ)]
        public static void NC_TRADE_PROPOSE_REQ(NetworkMessage Msg)
        {
            TradeLogic.RequestTrade(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_PROPOSEYES_ACK)]
        public static void NC_TRADE_PROPOSEYES_ACK(NetworkMessage Msg)
        {
            // The accept and refuse answers carry no fields, so TradeLogic must tell which
            // proposal they answer from the character alone.
            TradeLogic.AcceptTrade(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_PROPOSENO_ACK)]
        public static void NC_TRADE_PROPOSENO_ACK(NetworkMessage Msg)
        {
            TradeLogic.RejectTrade(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_UPBOARD_REQ)]
        public static void NC_TRADE_UPBOARD_REQ(NetworkMessage Msg)
        {
            // The one byte picks the item; taking off below reads it the same way.
            TradeLogic.AddItem(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_DOWNBOARD_REQ)]
        public static void NC_TRADE_DOWNBOARD_REQ(NetworkMessage Msg)
        {
            TradeLogic.RemoveItem(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_CENBOARDING_REQ)]
        public static void NC_TRADE_CENBOARDING_REQ(NetworkMessage Msg)
        {
            // The money on the board is a signed 64-bit amount.
            TradeLogic.ChangeMoney(Msg.Client.Character, Msg.ReadInt64());
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ)]
        public static void NC_TRADE_BOARDLOCK_REQ(NetworkMessage Msg)
        {
            TradeLogic.LockTrade(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_DECIDE_REQ)]
        public static void NC_TRADE_DECIDE_REQ(NetworkMessage Msg)
        {
            TradeLogic.ApproveTrade(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_TRADE_CANCEL_REQ)]
        public static void NC_TRADE_CANCEL_REQ(NetworkMessage Msg)
        {
            TradeLogic.CancelTrade(Msg.Client.Character);
        }
    }
}
