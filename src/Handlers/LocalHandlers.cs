/*
 * Handles the NC_LOCAL message family: zone registration, player find and summon, party and guild
 * changes, map links, and money or item grants addressed to a character by name. Most handlers
 * read fixed-width strings sized by REDLib.Constants and forward them to Logic or Service classes,
 * which look up the named character themselves. A few act directly: the money command rewrites a
 * character's Cen, the sub-map command removes a queued handle from a Field, and the instance-link
 * command stores an entry in TransferService.InstanceLinks. Every read moves the same position
 * forward, so field widths must match the sender's layout exactly.
 */
using System.Linq;
using REDLib;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.GameObjects.Characters;
using ZoneServer.Services;
using ZoneServer.Logic;
using REDLib.GameObjects;
using REDLib.World;

namespace ZoneServer.Handlers
{
	public static class LocalHandlers
	{
		[MessageHandler(NETCOMMAND.NC_LOCAL_REGISTERZONE_ACK)]
		public static void NC_LOCAL_REGISTERZONE_ACK(NetworkMessage msg)
		{
			// The acknowledgement carries a single boolean, which is passed straight to
			// WMServerLogic.DidZoneRegister.
			WMServerLogic.DidZoneRegister(msg.ReadBoolean());
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_REGISTERZONE_CMD)]
		public static void NC_LOCAL_REGISTERZONE_CMD(NetworkMessage Msg)
		{
			byte zoneID = Msg.ReadByte();
			// The address is a fixed 16-byte string and is followed by a 32-bit port.
			string address = Msg.ReadString(16);
			int port = Msg.ReadInt32();
			ZoneLogic.RegisterZone(zoneID, address, port);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_REGISTEROTHERZONE_CMD)]
		public static void NC_LOCAL_REGISTEROTHERZONE_CMD(NetworkMessage Msg)
		{
			byte zoneID = Msg.ReadByte();
			string address = Msg.ReadString(16);
			int port = Msg.ReadInt32();
			// This has the same layout as NC_LOCAL_REGISTERZONE_CMD, but the zone is registered
			// through ZoneService instead of ZoneLogic.
			ZoneService.RegisterZone(zoneID, address, port);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_UES_FRIEND_POINT_ACK)]
		public static void NC_LOCAL_UES_FRIEND_POINT_ACK(NetworkMessage msg)
		{
			// The fields are a character name, a 16-bit point count, an item name and a 32-bit
			// lot, with each string at its fixed constant width.
			string consumerName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			ushort friendPoints = msg.ReadUInt16();
			string itemName = msg.ReadString(REDLib.Constants.ITEM_NAME_LENGTH);
			int lot = msg.ReadInt32();
			FriendLogic.UseFriendPoints(consumerName, friendPoints, itemName, lot);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_CHAR_SUB_MONEY_CMD)]
		public static void NC_LOCAL_CHAR_SUB_MONEY_CMD(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			long value = msg.ReadInt64();

			// A name that CharacterService cannot find is ignored silently, so the command has no
			// effect for a character that is not present here.
			Character character;
			if (!CharacterService.TryGetCharacter(name, out character))
				return;

			// The new balance is computed here and set through ChangeCen. For example, Cen 1000
			// with value 250 gives 750.
			CharacterService.ChangeCen(character, character.Cen - value);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_GUILD_MEMBER_CHANGE_CMD)]
		public static void NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(NetworkMessage msg)
		{
			GuildLogic.Change(msg.ReadString(REDLib.Constants.NAME_LENGTH));
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PARTY_CREATE_CMD)]
		public static void NC_LOCAL_PARTY_CREATE_CMD(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			// Level and class ID follow the name as single bytes, the same as in the join command
			// below after its second name.
			byte level = msg.ReadByte();
			byte classID = msg.ReadByte();
			PartyLogic.Create(name, level, classID);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_JOIN_CMD)]
		public static void NC_LOCAL_PARTY_MEMBER_JOIN_CMD(NetworkMessage msg)
		{
			// The inviter comes before the joinee; swapping these reads would reverse the roles
			// passed to PartyLogic.Join.
			string inviter = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string joinee = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			byte level = msg.ReadByte();
			byte classID = msg.ReadByte();
			PartyLogic.Join(inviter, joinee, level, classID);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD)]
		public static void NC_LOCAL_PARTY_MEMBER_LEAVE_CMD(NetworkMessage msg)
		{
			PartyLogic.Leave(msg.ReadString(REDLib.Constants.NAME_LENGTH));
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PLAYERFIND_REQ)]
		public static void NC_LOCAL_PLAYERFIND_REQ(NetworkMessage msg)
		{
			string senderName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string querName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			// The receiving connection is passed along with both names, so Find knows which
			// connection the request came in on.
			CharacterLogic.Find(msg.Client, senderName, querName);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PLAYERFIND_ACK)]
		public static void NC_LOCAL_PLAYERFIND_ACK(NetworkMessage msg)
		{
			// Here the online flag comes before the names, whereas in NC_LOCAL_PLAYERSUMMON_ACK it
			// comes after them.
			bool isOnline = msg.ReadBoolean();
			string senderName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string querName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string mapIndx = msg.ReadString(REDLib.Constants.IDENTIFIER_LENGTH);
			int x = msg.ReadInt32();
			int y = msg.ReadInt32();
			CharacterLogic.Found(isOnline, senderName, querName, mapIndx, x, y);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PLAYERSUMMON_REQ)]
		public static void NC_LOCAL_PLAYERSUMMON_REQ(NetworkMessage msg)
		{
			string senderName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string querName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string mapIndx = msg.ReadString(REDLib.Constants.IDENTIFIER_LENGTH);
			int x = msg.ReadInt32();
			int y = msg.ReadInt32();
			// After the two names, this carries a map identifier and 32-bit coordinates in the
			// same shape as the find acknowledgement.
			CharacterLogic.Summon(msg.Client, senderName, querName, mapIndx, x, y);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PLAYERSUMMON_ACK)]
		public static void NC_LOCAL_PLAYERSUMMON_ACK(NetworkMessage msg)
		{
			string senderName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string querName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			// The boolean is read inside the call, after both names are already in locals, which
			// matches a layout where the flag follows the names.
			CharacterLogic.Summoned(msg.ReadBoolean(), senderName, querName);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_PARTY_CHANGEMASTER_CMD)]
		public static void NC_LOCAL_PARTY_CHANGEMASTER_CMD(NetworkMessage msg)
		{
			PartyLogic.ChangeMaster(msg.ReadString(REDLib.Constants.NAME_LENGTH));
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_MAP_DECSUB_CMD)]
		public static void NC_LOCAL_MAP_DECSUB_CMD(NetworkMessage msg)
		{
			string mapName = msg.ReadString(REDLib.Constants.NAME_LENGTH);

			// When the lookup gives null, the command does nothing; otherwise one handle is taken
			// out of SubHandles and the value is discarded.
			Field map = Program.Field[mapName];
			if (map != null)
			{
				int subMapHandle;
				map.SubHandles.TryDequeue(out subMapHandle);
			}
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_MAP_LINKINSTANCE_CMD)]
		public static void NC_LOCAL_MAP_LINKINSTANCE_CMD(NetworkMessage msg)
		{
			string mapName = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			int mapHandle = msg.ReadInt32();
			byte channel = msg.ReadByte();
			// The link is stored under the map name by indexer assignment, so a later command for
			// the same name replaces the earlier handle and channel.
			TransferService.InstanceLinks[mapName] = new InstanceLink(mapHandle, channel);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK)]
		public static void NC_LOCAL_MAP_LINK_ACK(NetworkMessage msg)
		{
			// All eight fields, including the result code, are forwarded unchanged to
			// LinkService.TryLink.
			ushort result = msg.ReadUInt16();
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string mapIndx = msg.ReadString(REDLib.Constants.IDENTIFIER_LENGTH);
			int handle = msg.ReadInt32();
			int x = msg.ReadInt32();
			int y = msg.ReadInt32();
			int charges = msg.ReadInt32();
			byte channel = msg.ReadByte();
			LinkService.TryLink(result, name, mapIndx, handle, x, y, charges, channel);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD)]
		public static void NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(NetworkMessage msg)
		{
			int guildUID = msg.ReadInt32();
			// Everything after the guild UID is taken as one block through RemainingBytes and
			// passed on unparsed, so this handler does not depend on the item layout. The deposit
			// and withdraw notices below use the same shape.
			byte[] data = msg.ReadBytes(msg.RemainingBytes);

			GuildLogic.BroadcastMovedItem(guildUID, data);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT)]
		public static void NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(NetworkMessage msg)
		{
			int guildUID = msg.ReadInt32();
			byte[] data = msg.ReadBytes(msg.RemainingBytes);

			GuildLogic.BroadcastDepositItem(guildUID, data);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW)]
		public static void NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(NetworkMessage msg)
		{
			int guildUID = msg.ReadInt32();
			byte[] data = msg.ReadBytes(msg.RemainingBytes);

			GuildLogic.BroadcastWithdrawItem(guildUID, data);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_CHAR_BLOCKDATA_ERR)]
		public static void NC_LOCAL_CHAR_BLOCKDATA_ERR(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			CharacterLogic.BlockInfoError(name);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_HOLY_PROMISE_REWARD_CMD)]
		public static void NC_LOCAL_HOLY_PROMISE_REWARD_CMD(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			string item = msg.ReadString(REDLib.Constants.ITEM_NAME_LENGTH);
			// Lot and upgrade are single bytes here, unlike the 32-bit lots elsewhere; five 32-bit
			// values follow in the order str, end, dex, int, spr.
			byte lot = msg.ReadByte();
			byte upgrade = msg.ReadByte();
			int str = msg.ReadInt32();
			int end = msg.ReadInt32();
			int dex = msg.ReadInt32();
			// The local is written as @int because int is a C# keyword.
			int @int = msg.ReadInt32();
			int spr = msg.ReadInt32();
			ItemLogic.HolyPromiseReward(name, item, lot, upgrade, str, end, dex, @int, spr);
		}

		[MessageHandler(NETCOMMAND.NC_LOCAL_LINKING_MOUNT_CMD)]
		public static void NC_LOCAL_LINKING_MOUNT_CMD(NetworkMessage msg)
		{
			string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
			// The inventory slot is a single byte after the name.
			byte invSlot = msg.ReadByte();
			MoverService.AddMountLink(name, invSlot);
		}
	}
}
