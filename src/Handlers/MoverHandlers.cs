/*
 * Passes ride requests to MoverLogic. Getting on reads the 16-bit handle of the object to ride,
 * then a one-byte slot on it; getting off carries no fields.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
	public static class MoverHandlers
	{
		[MessageHandler(NETCOMMAND.NC_MOVER_RIDE_ON_REQ)]
		public static void NC_MOVER_RIDE_ON_REQ(NetworkMessage Msg)
		{
			ushort mountObjectID = Msg.ReadUInt16();
			byte mountSlot = Msg.ReadByte();
			MoverLogic.JoinRide(Msg.Client.Character, mountObjectID, mountSlot);
		}

		[MessageHandler(NETCOMMAND.NC_MOVER_RIDE_OFF_REQ)]
		public static void NC_MOVER_RIDE_OFF_REQ(NetworkMessage Msg)
		{
			MoverLogic.LeaveRide(Msg.Client.Character);
		}
	}
}
