using REDLib;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Local;
using ZoneServer.Logic;

namespace ZoneServer.Services
{
    /// <summary>Moves characters to another map: at once when this zone holds the map, else through the world manager to the zone that does.</summary>
    internal static class LinkService
    {

        /// <summary>
        /// Fixed widths of the text fields in NC_MAP_LINKOTHER_CMD.
        /// </summary>
        private const int MapNameLength = 12;
        private const int IPLength = 16;
        private const int ValidateLength = 64;

        /// <summary>Sends a character to a map; with checkState a dead character stays where it is.</summary>
        internal static void LinkTo(Character character, string mapIndx, double x, double y, double d = 180, int handle = 0, byte mode = 1, bool checkState = true)
        {
            // A request while another link is pending is dropped.
            if (character == null || character.IsLoggedOut || character.IsLinking || string.IsNullOrEmpty(mapIndx))
            {
                return;
            }

            // Error code 1 is the generic failure sent by every local check.
            if (checkState && character.IsDead)
            {
                Fail(character, 1);
                return;
            }

            // An open trade is cancelled before the character leaves.
            if (character.IsTrading)
            {
                TradeLogic.CancelTrade(character);
            }

            // MapInfo holds only the maps this zone runs; Field knows every map.
            if (Program.MapInfo.ContainsKey(mapIndx))
            {
                LinkSame(character, mapIndx, (int)x, (int)y, d, handle, mode);
                return;
            }

            if (Program.Field[mapIndx] == null)
            {
                Log.Warn($"LinkService::LinkTo -> '{character.Name}' asked for unknown map '{mapIndx}'");
                Fail(character, 1);
                return;
            }

            // another zone holds the map: the world manager reserves the place and answers with NC_LOCAL_MAP_LINK_ACK (TryLink)
            character.IsLinking = true;
            new PROTO_NC_LOCAL_MAP_LINK_REQ(character.Name, mapIndx, (int)x, (int)y, (int)d).SendLocal(Program.ServerInstance.WMServer);
        }

        /// <summary>The world manager's answer to a link request: a result of 0 lets the character go, paying the charges (cen) first.</summary>
        internal static void TryLink(ushort result, string name, string mapIndx, int handle, int x, int y, int charges, byte mode)
        {
            if (!CharacterService.TryGetCharacter(name, out var character) || character.IsLoggedOut)
            {
                return;
            }

            // Cleared whatever the outcome; LinkSame and LinkOther set it again when the link goes
            // ahead.
            character.IsLinking = false;

            if (result != 0)
            {
                Log.Warn($"LinkService::TryLink -> link of '{name}' to '{mapIndx}' refused ({result})");
                Fail(character, result);
                return;
            }

            // The charge is paid only after the world manager agrees, and only in full. With too
            // little cen the link fails and nothing is taken.
            if (charges > 0)
            {
                if (character.Cen < charges)
                {
                    new PROTO_NC_ACT_NOTICE_CMD("Not enough money to travel there.").Send(character);
                    Fail(character, 1);
                    return;
                }

                CharacterService.ChangeCen(character, character.Cen - charges);
            }

            if (Program.MapInfo.ContainsKey(mapIndx))
            {
                // A link confirmed by the world manager always faces the character at 180.
                LinkSame(character, mapIndx, x, y, 180, handle, mode);
            }
            else
            {
                LinkOther(character, mapIndx, x, y);
            }
        }

        // the map is on this zone: the character leaves its map here, and enters the new one when its client sends NC_MAP_LOGINCOMPLETE_CMD
        private static void LinkSame(Character character, string mapIndx, int x, int y, double d, int handle, byte mode)
        {
            var map = MapService.Find(mapIndx, handle, mode);
            if (map == null || !Program.MapIDs.TryGetValue(mapIndx, out ushort mapID))
            {
                Fail(character, 1);
                return;
            }

            // The mount is recorded before Leave, and IsLinking stays set until the client
            // completes its login.
            character.IsLinking = true;
            character.LinkingMount = character.Mount;
            MapService.Leave(character);

            character.MapIndx = mapIndx;
            character.Position.Map = map;
            character.Position.X = x;
            character.Position.Y = y;
            character.Position.D = d;

            // Coordinates are sent as uint, so negative values wrap around.
            var message = new NetworkMessage(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            message.Write(mapID);
            message.Write((uint)x);
            message.Write((uint)y);
            message.Send(character.Client);

            CharacterService.QueueSave(character, CharacterService.SaveLocation);
        }

        // the map is on another zone: the client goes there, and this zone saves and lets the character go
        private static void LinkOther(Character character, string mapIndx, int x, int y)
        {
            var field = Program.Field[mapIndx];
            // The zone is found by the field's ZoneNo among the other zones.
            var zone = field == null ? null : ZoneService.OtherZones.Find(z => z.Number == field.ZoneNo);
            if (zone == null)
            {
                Log.Warn($"LinkService::LinkOther -> no zone holds '{mapIndx}' for '{character.Name}'");
                Fail(character, 1);
                return;
            }

            character.IsLinking = true;

            if (character.Mount != null)
            {
                // The other zone is told the mount's inventory slot before the client is sent
                // there.
                var mount = new NetworkMessage(NETCOMMAND.NC_LOCAL_LINKING_MOUNT_CMD);
                mount.Write(character.Name, REDLib.Constants.NAME_LENGTH);
                mount.Write(character.Mount.InventorySlot);
                mount.SendLocal(zone.Client);
            }

            character.MapIndx = mapIndx;
            character.Position.X = x;
            character.Position.Y = y;
            // The transfer is registered by name before the client is told where to go.
            TransferService.AddTransfer(character.Name);

            var message = new NetworkMessage(NETCOMMAND.NC_MAP_LINKOTHER_CMD);
            message.Write(character.Client.Handle);
            message.Write(mapIndx, MapNameLength);
            message.Write((uint)x);
            message.Write((uint)y);
            message.Write(zone.IPAddress, IPLength);
            message.Write((ushort)zone.Port);
            message.Write(character.Name, ValidateLength);
            message.Send(character.Client);

            // the client leaves for the other zone; whether or not it has cut the connection by then, the character logs out here
            DelayedAction.Add(() => CharacterLogic.Logout(character, true), 2000);
        }

        /// <summary>
        /// Clearing IsLinking lets the next link request through.
        /// </summary>
        private static void Fail(Character character, ushort error)
        {
            character.IsLinking = false;
            var message = new NetworkMessage(NETCOMMAND.NC_MAP_LINK_FAIL_CMD);
            message.Write(error);
            message.Send(character.Client);
        }
    }
}
