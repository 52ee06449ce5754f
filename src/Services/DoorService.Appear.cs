/*
 * Sends one client the packet that builds a door. Build converts integer coordinates and forwards
 * them to the overload that takes a double X.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.Doors;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.World;
using System.Linq;

namespace ZoneServer.Services
{
    internal static partial class DoorService
    {
        internal static void AppearDoor(Client Client, Door Door)
        {
            var Appear = new PROTO_NC_BRIEFINFO_BUILDDOOR_CMD(Door);

            // A scale above 1000, such as 1200, forces direction 1 in the packet. A scale of
            // exactly 1000 keeps the direction the packet was built with.
            if (Door.Scale > 1000)
                Appear.Direction = 1;
            Appear.Send(Client);
        }

        // the door's data comes from MobInfo, as in the fuller Build of this class
        internal static Door Build(string Index, MapInstance Map, int X, int Y, int Direction, ushort Scale) =>
            Build(Index, Map, (double)X, Y, Direction, Scale);
    }
}
