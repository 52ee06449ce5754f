using REDLib.Collections;

namespace REDLib.KQ
{
    /// <summary>A row of KingdomQuestMap.shn: the town map that opens a kingdom quest and the maps it plays on.</summary>
    public class KQMap
    {
        public string BaseMap { get; set; }
        public FastList<string> Maps { get; } = new FastList<string>();
    }
}
