/*
 * Forwards the menu option index chosen by the client to RequestService, together with the request
 * currently held in the character's ActiveRequest.
 */
using REDLib;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using ZoneServer.Logic;
using REDLib.GameObjects;
using ZoneServer.Services;

namespace ZoneServer.Handlers
{
	public static class MenuHandlers
	{
		[MessageHandler(NETCOMMAND.NC_MENU_SERVERMENU_ACK)]
		public static void NC_MENU_SERVERMENU_ACK(NetworkMessage Msg)
		{
			byte index = Msg.ReadByte();
			RequestService.ProcessRequest(Msg.Client.Character.ActiveRequest, index);
		}
	}
}
