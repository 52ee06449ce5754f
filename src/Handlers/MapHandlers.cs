/*
 * Handles map login, login completion, town portal and map link messages. It reads their fields in
 * wire order and passes them to CharacterLogic, TownPortalService or LinkService, together with
 * the sending client or its character.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using ZoneServer.Logic;
using REDLib.World;
using ZoneServer.Services;

namespace ZoneServer.Handlers
{
	public static class MapHandlers
	{
		[MessageHandler(NETCOMMAND.NC_MAP_LOGIN_REQ)]
		public static void NC_MAP_LOGIN_REQ(NetworkMessage Msg)
		{
			ushort wmHandle = Msg.ReadUInt16();
			string name = Msg.ReadString(REDLib.Constants.NAME_LENGTH);

			// The whole message is passed on after the handle and name are read, so Login works
			// with a read position already past the name.
			CharacterLogic.Login(Msg.Client, wmHandle, name, Msg);
		}

		[MessageHandler(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD)]
		public static void NC_MAP_LOGINCOMPLETE_CMD(NetworkMessage Msg)
		{
			CharacterLogic.FinishLogin(Msg.Client.Character);
		}

		[MessageHandler(NETCOMMAND.NC_MAP_TOWNPORTAL_REQ)]
		public static void NC_MAP_TOWNPORTAL_REQ(NetworkMessage Msg)
		{
			byte type = Msg.ReadByte();
            TownPortalService.TownPortalLink(Msg.Client.Character, type);
		}

		[MessageHandler(NETCOMMAND.NC_MAP_LINK_CMD)]
		public static void NC_MAP_LINK_CMD(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string dstMap = msg.ReadString(REDLib.Constants.IDENTIFIER_LENGTH);
			int magicHandle = msg.ReadInt32();
			int x = msg.ReadInt32();
			int y = msg.ReadInt32();
			byte spawnIndex = msg.ReadByte();

			Character character;
			// A name not found by CharacterService is ignored; otherwise the character is linked
			// with a fixed 180.0 argument alongside the received coordinates, handle and spawn
			// index.
			if (CharacterService.TryGetCharacter(name, out character))
				LinkService.LinkTo(character, dstMap, x, y, 180.0, magicHandle, spawnIndex);
		}
	}
}
