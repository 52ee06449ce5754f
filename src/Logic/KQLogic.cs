/*
 * Attaches a kingdom quest to a map instance and records each player's team. The quest is the
 * first one whose map's base map equals the map index. Player entries go into the shared
 * KQService.KQPlayers table, keyed by name.
 */
using REDLib.KQ;
using REDLib.Networking.Messages;
using REDLib.Platform;
using REDLib.World;

using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class KQLogic
    {
        internal static void Make(string mapIndx, int handle, ushort playerCount, NetworkMessage msg)
        {
            MapInstance Instance = MapService.Find(mapIndx, handle);
            // If either lookup fails, the method returns before any player entry is read from the
            // message.
            if (Instance == null) return;

            KingdomQuest KQ = Program.KingdomQuest.Filter((kq) => kq.Map?.BaseMap == mapIndx)[0];
            if (KQ == null) return;

            Instance.KQ = KQ;

            for (int i = 0; i < playerCount; i++)
            {
                string name = msg.ReadString(REDLib.Constants.NAME_LENGTH);
                KQTeamType type = (KQTeamType)msg.ReadByte();

                KQService.KQPlayers.Add(name, new KQPlayer() { Name = name, TeamType = type });
            }
        }
    }
}
