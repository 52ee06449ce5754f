using System.Collections.Generic;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Local;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.World;
using GameParty = REDLib.Party.Party;

namespace REDLib.Networking.Messages
{
    /// <summary>Sending to characters, maps, parties and the other zones; each Broadcast answers how many it reached.</summary>
    public partial class NetworkMessage
    {
        /// <summary>Sends to a character's game client; false when it has no connected one.</summary>
        public bool Send(Character character, bool flush = false)
        {
            var client = character?.Client;
            if (client == null || !client.IsConnected)
                return false;
            Send(client, flush);
            return true;
        }

        public void Send(params Character[] characters) => Send((IEnumerable<Character>)characters);

        public void Send(IEnumerable<Character> characters)
        {
            if (characters == null)
                return;
            foreach (var character in characters)
                Send(character);
        }

        /// <summary>Sends to every character on a map instance, but those of the given clients.</summary>
        public int Broadcast(MapInstance map, params Client[] except)
        {
            if (map == null)
                return 0;
            int count = 0;
            foreach (var character in map.ActiveCharacters)
            {
                if (SendUnlessExcepted(character, except))
                    count++;
            }
            return count;
        }

        /// <summary>Sends to the characters of a map instance in sight of a point.</summary>
        public int Broadcast(MapInstance map, double x, double y)
        {
            if (map == null)
                return 0;
            int sight = map.Map?.Sight ?? 0;
            int count = 0;
            foreach (var character in map.ActiveCharacters)
            {
                if (character.Position != null && character.Position.IsInCircle(x, y, sight) && Send(character))
                    count++;
            }
            return count;
        }

        /// <summary>Sends to the characters that see an object (and to the object, when it is a character), but those of the given clients.</summary>
        public int Broadcast(GameObject obj, params Client[] except)
        {
            if (obj == null)
                return 0;

            var reached = new HashSet<GameObject>();
            int count = 0;
            if (obj is Character self && reached.Add(self) && SendUnlessExcepted(self, except))
                count++;

            foreach (var seer in GetSeers(obj))
            {
                if (reached.Add(seer) && SendUnlessExcepted(seer, except))
                    count++;
            }
            return count;
        }

        /// <summary>Sends to the characters that see an object (and to the object, when it is a character), but the given characters.</summary>
        public int CBroadcast(GameObject obj, params Character[] except)
        {
            var clients = new FastList<Client>();
            if (except != null)
            {
                foreach (var character in except)
                {
                    if (character?.Client != null)
                        clients.Add(character.Client);
                }
            }
            return Broadcast(obj, clients.ToArray());
        }

        /// <summary>Sends to the online members of a party (only those on the given map when sameMapOnly), but the excepted one.</summary>
        public int Broadcast(GameParty party, bool sameMapOnly, MapInstance map, PartyMember except)
        {
            if (party == null)
                return 0;
            int count = 0;
            foreach (var member in party.Members.ToArray())
            {
                if (member == null || member == except || !member.IsOnline)
                    continue;
                if (sameMapOnly && member.Character.Position?.Map != map)
                    continue;
                if (Send(member.Character))
                    count++;
            }
            return count;
        }

        /// <summary>Sends to other zone servers.</summary>
        public int Broadcast(IEnumerable<Zone> zones)
        {
            if (zones == null)
                return 0;
            int count = 0;
            foreach (var zone in new FastList<Zone>(zones))
            {
                if (zone?.Client == null || !zone.Client.IsConnected)
                    continue;
                SendLocal(zone.Client);
                count++;
            }
            return count;
        }

        private bool SendUnlessExcepted(Character character, Client[] except)
        {
            var client = character?.Client;
            if (client == null || !client.IsConnected)
                return false;
            if (except != null)
            {
                for (int i = 0; i < except.Length; i++)
                {
                    if (except[i] == client)
                        return false;
                }
            }
            Send(client);
            return true;
        }

        /// <summary>The characters that see an object: those in its sight list, or, for the kinds of object
        /// whose sight list is not kept up to date, the characters of its map within the map's sight.</summary>
        private static IEnumerable<Character> GetSeers(GameObject obj)
        {
            var map = obj.Position?.Map;
            bool keepsSight = obj.Type == GameObjectType.Character || obj.Type == GameObjectType.Mob
                || obj.Type == GameObjectType.Door || obj.Type == GameObjectType.Mover;

            if (keepsSight)
            {
                foreach (var seen in obj.VisibleObjects.ToArray())
                {
                    if (seen is Character character && (map == null || character.Position?.Map == map))
                        yield return character;
                }
                yield break;
            }

            if (map == null)
                yield break;

            int sight = map.Map?.Sight ?? 0;
            foreach (var character in map.ActiveCharacters)
            {
                if (character.Position != null && character.Position.DistanceTo(obj.Position) <= sight)
                    yield return character;
            }
        }
    }
}
