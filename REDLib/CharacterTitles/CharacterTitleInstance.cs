namespace REDLib.CharacterTitles
{
    /// <summary>One element of a title: the value and fame that earn it; a character's copy also carries whether it is worn.</summary>
    public class CharacterTitleInstance
    {
        public CharacterTitle Title { get; set; }
        public byte ElementNo { get; set; }
        public int Value { get; set; }
        public int Fame { get; set; }
        public CT_ELEMENT_VALUE ElementValue { get; set; }

        public CharacterTitleInstance(CharacterTitle title)
        {
            Title = title;
        }

        /// <summary>A copy for one character, so its ElementValue is its own.</summary>
        public CharacterTitleInstance Duplicate() => (CharacterTitleInstance)MemberwiseClone();
    }
}
