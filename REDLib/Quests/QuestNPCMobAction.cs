namespace REDLib.Quests
{
    /// <summary>What a quest's end condition wants done to an NPC or mob.</summary>
    public enum QuestNPCMobAction : byte
    {
        MustKill = 0,
        SpawnAndDelete = 1
    }
}
