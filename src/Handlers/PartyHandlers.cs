/*
 * Answers a party member info request by sending details of the requesting character's own party
 * back to that character.
 */
using ZoneServer.Services;
using REDLib.Networking.Messages;
using REDLib;

namespace ZoneServer.Handlers
{
	public static class PartyHandlers
	{
		[MessageHandler(NETCOMMAND.NC_PARTY_MEMBERINFOREQ_CMD)]
		public static void NC_PARTY_MEMBERINFOREQ_CMD(NetworkMessage msg)
		{
			PartyService.SendPartyInfo(msg.Client.Character.Party, msg.Client.Character);
		}
	}
}
