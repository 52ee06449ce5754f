using REDLib.GameObjects;
using REDLib.GameObjects.Doors;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.World;
using REDLib.World.Maps;
using System.Linq;

namespace ZoneServer.Services
{
    internal static partial class DoorService
    {
        internal static void AppearDoor(Client Client, Door Door)
        {
            var Appear = new PROTO_NC_BRIEFINFO_BUILDDOOR_CMD(Door);

            if (Door.Scale > 1000)
                Appear.Direction = 1;
            Appear.Send(Client);
        }

        internal static Door Build(string Index, MapInstance Map, int X, int Y, int Direction, ushort Scale)
        {
            var map_info = Program.Map.DStorage.Maps.Filter(x => x.MapIndx == Map.Map.Index)[0];

            var _object = map_info.StaticObjects.Filter(x => x.Index == Index)[0];

            if (_object == null)
                return null;

            var handle = GameObjectAllocator.Allocate(GameObjectType.Door);
            var door = new Door
            {
                AI = null,
                Block = "OPEN",
                Handle = handle,
                Index = _object.Id,
                Name = _object.Name,
                Type = GameObjectType.Door,
                IsVisible = true,
                Position = new Position(Map, X, Y, Direction),
                UseSkillIndx = _object.UseSkillIndx,
                Scale = Scale,
                HasMaxScale = (ushort)_object.MaxScale,
                MaxScale = Scale,
                Owner = handle
            };

            var Msg = new PROTO_NC_KQ_DOOR_CHANGE_VALUE_CMD(door, 1);
            Msg.Broadcast(Map, null);

            return door;
        }
    }
}
