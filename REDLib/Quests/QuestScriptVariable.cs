namespace REDLib.Quests
{
    /// <summary>Variables a quest script names without their QSV_ prefix (RESULT, NUM1).</summary>
    public enum QuestScriptVariable
    {
        QSV_NUM1 = 0,
        QSV_RESULT = 1
    }
}
