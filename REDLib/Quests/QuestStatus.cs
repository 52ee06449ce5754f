namespace REDLib.Quests
{
    /// <summary>Where a character stands with a quest; stored as a byte in the database.</summary>
    public enum QuestStatus : byte
    {
        AVAILABLE = 0,
        READ = 1,
        DOING = 2,
        SUCCESSED = 3,
        FAILED = 4,
        DONE = 5,
        GIVEN_UP = 6
    }
}
