namespace REDLib.Skills
{
    /// <summary>IDs of the skills the server treats specially, looked up by index name when the data loads (0 = not present).</summary>
    public static class SpecialSkills
    {
        public static ushort PotionProductMain;
        public static ushort ScrollProductMain;
        public static ushort StoneProductMain;
        public static ushort ResolveProductMain;
        public static ushort CompoundProductMain;
        public static ushort SummonMate;
    }
}
