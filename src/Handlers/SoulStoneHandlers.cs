/*
 * Handles HP and SP soul stone messages. The use requests pass the client to CharacterLogic, while
 * the buy requests read a count and pass it with the character to TradeLogic.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
	public static class SoulStoneHandlers
	{
		#region CMD
		[MessageHandler(NETCOMMAND.NC_SOULSTONE_HP_USE_REQ)]
		public static void NC_SOULSTONE_HP_USE_REQ(NetworkMessage Msg)
		{
			CharacterLogic.UseHPStone(Msg.Client);
		}
		#endregion
		#region REQ
		[MessageHandler(NETCOMMAND.NC_SOULSTONE_SP_USE_REQ)]
		public static void NC_SOULSTONE_SP_USE_REQ(NetworkMessage Msg)
		{
			CharacterLogic.UseSPStone(Msg.Client);
		}

		[MessageHandler(NETCOMMAND.NC_SOULSTONE_HP_BUY_REQ)]
		public static void NC_SOULSTONE_HP_BUY_REQ(NetworkMessage msg)
		{
			// The count is an unsigned 16-bit value, so at most 65535 stones can be asked for in
			// one request.
			ushort count = msg.ReadUInt16();
			TradeLogic.BuyHPStone(msg.Client.Character, count);
		}

		[MessageHandler(NETCOMMAND.NC_SOULSTONE_SP_BUY_REQ)]
		public static void NC_SOULSTONE_SP_BUY_REQ(NetworkMessage msg)
		{
			ushort count = msg.ReadUInt16();
			TradeLogic.BuySPStone(msg.Client.Character, count);
		}
		#endregion
	}
}
