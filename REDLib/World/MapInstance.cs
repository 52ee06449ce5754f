/*
 * Keeps the objects present on one map copy in a single list, and derives its characters, booths
 * and mobs from that list on each read.
 */
using System.Linq;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.KQ;

namespace REDLib.World
{
    /// <summary>One running copy of a map (the map itself, or an instance of it), with the objects on it.</summary>
    public class MapInstance
    {
        public MapInstance(Map map)
        {
            Map = map;
            MobRegens = new FastList<MobRegen>();
        }

        public Map Map { get; }
        public int Handle { get; set; }
        public KingdomQuest KQ { get; set; }
        public int MobKillCount { get; set; }
        public FastList<MobRegen> MobRegens { get; set; }
        public FastList<GameObject> ActiveObjects { get; } = new FastList<GameObject>();

        /// <summary>
        /// Each read builds a new list from ActiveObjects.ToArray(), so adding to or removing from
        /// the result does not touch ActiveObjects.
        /// </summary>
        public FastList<Character> ActiveCharacters =>
            new FastList<Character>(ActiveObjects.ToArray().OfType<Character>());

        public FastList<Booth> ActiveBooths =>
            new FastList<Booth>(ActiveObjects.ToArray().OfType<Character>().Where(c => c.Booth != null).Select(c => c.Booth));

        /// <summary>
        /// Keeps only MobInstance objects whose Type is Mob, so a MobInstance of another type is
        /// left out.
        /// </summary>
        public FastList<MobInstance> GetActiveMobs() =>
            new FastList<MobInstance>(ActiveObjects.ToArray().OfType<MobInstance>().Where(m => m.Type == GameObjectType.Mob));
    }
}
