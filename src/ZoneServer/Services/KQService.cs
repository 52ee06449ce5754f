using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.KQ;

namespace ZoneServer.Services
{
    /// <summary>The players the world manager sent into kingdom quests, and the team each one joins when it logs in to the quest's map.</summary>
    internal static class KQService
    {
        internal static FastConcurrentDictionary<string, KQPlayer> KQPlayers = new FastConcurrentDictionary<string, KQPlayer>();

        internal static void GetKQ(Character character)
        {
            if (character == null)
            {
                return;
            }

            character.KQPlayer = character.Position?.Map?.KQ != null && KQPlayers.TryGetValue(character.Name, out var player) ? player : null;
        }
    }
}
