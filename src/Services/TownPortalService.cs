/*
 * Moves a character to a configured town portal destination by index.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.Map;
using REDLib.World;

namespace ZoneServer.Services
{
    internal static class TownPortalService
    {
        internal static void TownPortalLink(Character character, byte indx)
        {
            // An unknown index returns without sending any reply.
            if (!Program.TownPortal.TryGetValue(indx, out TownPortalInfo info))
                return;

            new PROTO_NC_MAP_TOWNPORTAL_ACK(REDLib.TownPortalErrorCode.Success).Send(character);

            // The actual map move is requested from WMServer by character name, after the success
            // reply has already gone to the client.
            new PROTO_NC_LOCAL_MAP_LINK_REQ(character.Name, info.MapIndx, info.Location.X, info.Location.Y, 180).SendLocal(Program.ServerInstance.WMServer);
        }
    }
}
