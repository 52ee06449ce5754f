using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.MiniHouse;

namespace REDLib.GameObjects.Items
{
    /// <summary>A character's open booth: what it sells or buys and who is walking to it.</summary>
    public class Booth
    {
        public Booth(BoothType type, Character owner)
        {
            Type = type;
            Owner = owner;
        }

        public BoothType Type { get; set; }
        public Character Owner { get; set; }
        public FastList<BoothItem> Items { get; } = new FastList<BoothItem>();
        public FastList<Character> OnTheWay { get; } = new FastList<Character>();
        public bool IsRepairing { get; set; }
    }
}
