using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;

namespace REDLib.Battle
{
    /// <summary>An item action being checked: the wearer, the subject and object it names, its condition and effect, and the hit.</summary>
    public class ItemActionArgs
    {
        public Character Me { get; set; }
        public GameObject Subject { get; set; }
        public GameObject Object { get; set; }
        public ItemActionCondition Condition { get; set; }
        public ItemActionEffect Effect { get; set; }
        public HitResult Hit { get; set; }
    }
}
