using REDLib.CharacterTitles;
using REDLib.Collections;

namespace REDLib.CollectCard
{
    /// <summary>A collectable card (CollectCard.shn): its item, grade, drop weight in its mob group, and the titles it grants.</summary>
    public class Card
    {
        public ushort ID { get; set; }
        public string ItemIndx { get; set; }
        public CardGrade Grade { get; set; }
        public ushort DropRate { get; set; }
        public uint Group { get; set; }
        public FastList<CHARACTER_TITLE_TYPE> Titles { get; set; } = new FastList<CHARACTER_TITLE_TYPE>();
    }
}
