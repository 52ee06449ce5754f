using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects;
using REDLib.KQ;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.World;

namespace ZoneServer.Services
{
    /// <summary>The players the world manager sent into kingdom quests, and the team each one joins when it logs in to the quest's map.</summary>
    internal static class KQService
    {
        /// <summary>
        /// Keyed by character name.
        /// </summary>
        internal static FastConcurrentDictionary<string, KQPlayer> KQPlayers = new FastConcurrentDictionary<string, KQPlayer>();

        internal static void GetKQ(Character character)
        {
            if (character == null)
            {
                return;
            }

            // A character has a KQPlayer only while its map runs a kingdom quest; otherwise it is
            // null.
            character.KQPlayer = character.Position?.Map?.KQ != null && KQPlayers.TryGetValue(character.Name, out var player) ? player : null;
        }

        /// <summary>Ends the kingdom quest of the map: its players leave their teams.</summary>
        internal static void End(MapInstance map)
        {
            // KQ is cleared first, so GetKQ below sets every character's KQPlayer to null.
            map.KQ = null;
            foreach (var obj in map.ActiveObjects.Filter(o => o.Type == GameObjectType.Character))
            {
                var character = (Character)obj;
                KQPlayers.Remove(character.Name);
                GetKQ(character);
                new PROTO_NC_KQ_TEAM_TYPE_CMD(character).Send(character.Client);
            }
        }
    }
}
