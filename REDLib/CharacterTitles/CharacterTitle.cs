using REDLib.Collections;

namespace REDLib.CharacterTitles
{
    /// <summary>A row of CharacterTitleData.shn: one title kind and its up to four elements (grades), keyed by element number.</summary>
    public class CharacterTitle
    {
        public CHARACTER_TITLE_TYPE Type { get; set; }
        public bool Permit { get; set; }
        public bool Refresh { get; set; }
        public FastDictionary<byte, CharacterTitleInstance> Titles { get; } = new FastDictionary<byte, CharacterTitleInstance>();
    }
}
