/*
 * Creates a door from the mob template whose IndxName matches, places it on the given map instance
 * at the given coordinates, heading and scale, and announces it to nearby players. An unknown name
 * returns null before any handle is allocated.
 */
#region Using Directives


using System.Data.Odbc;
using System.Net.NetworkInformation;

using ZoneServer;

using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Quest;
using REDLib.Platform;
using REDLib.SQL;
using REDLib.World;


#endregion


namespace ZoneServer.Services
{
    static partial class DoorService
    {
        #region Methods

        internal static Door Build(string indxName, MapInstance map, double x, double y, double dir, ushort scale)
        {
            Mob mob;

            if (!Program.MobInfo.TryGetValue(indxName, out mob))
                return null;

            Door instance = new Door
            {
                Handle = GameObjectAllocator.Allocate(GameObjectType.Door),
                Mob = mob,
                Position = new Position(map, x, y, dir),
                Scale = scale,
                Block = ""
            };

            // Visibility is computed from the map's sight range before the door is registered and
            // broadcast.
            instance.VisibleObjects = instance.Position.GetSurroundingObjects(map.Map.Sight);

            map.ActiveObjects.Add(instance);

            // Broadcast new door creation message.
            new PROTO_NC_BRIEFINFO_BUILDDOOR_CMD(instance).Broadcast(instance);

            return instance;
        }

        #endregion
    }
}
