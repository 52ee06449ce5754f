using REDLib;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Threading;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    /// <summary>Saves the characters online every few minutes; holds the predicates to find a character among objects.</summary>
    public class CharacterEngine : IEngine
    {
        private const long SaveInterval = 5 * 60 * 1000;

        private long NextSave = -1;

        public static bool ByHandle(GameObject gameObject, Client client) =>
            gameObject is Character character && client != null && character.Client?.Handle == client.Handle;

        public void Main(long now)
        {
            if (NextSave < 0)
            {
                NextSave = now + SaveInterval;
            }

            if (now < NextSave)
            {
                return;
            }

            NextSave = now + SaveInterval;

            for (int x = CharacterService.CharactersOnline.GetUpperBound(); x >= 0; x--)
            {
                Character character = CharacterService.CharactersOnline[x];
                if (character != null && !character.IsLoggedOut && !character.IsLinking)
                {
                    ThreadPool.Instance.QueueWorkItem(() => CharacterService.SaveCharacter(character));
                }
            }
        }
    }
}
