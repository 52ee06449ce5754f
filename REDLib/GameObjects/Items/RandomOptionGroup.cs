using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>The random options an item may roll and how many of them.</summary>
    public class RandomOptionGroup
    {
        public FastDictionary<RandomOptionType, RandomOption> Options { get; } = new FastDictionary<RandomOptionType, RandomOption>();
        public FastList<RandomOptionCount> OptionCount { get; } = new FastList<RandomOptionCount>();
    }
}
