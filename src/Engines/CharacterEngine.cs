using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Networking;

namespace ZoneServer.Engines
{
    /// <summary>Holds the predicates to find a character among objects.</summary>
    public class CharacterEngine
    {
        /// <summary>
        /// Matches only a Character whose client handle equals the given client's handle; a null
        /// client never matches.
        /// </summary>
        public static bool ByHandle(GameObject gameObject, Client client) =>
            gameObject is Character character && client != null && character.Client?.Handle == client.Handle;
    }
}
