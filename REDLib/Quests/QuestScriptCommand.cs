namespace REDLib.Quests
{
    /// <summary>The command word that starts a quest script line; NONE once the script has no lines left, LABEL for a ":NAME" jump point.</summary>
    public enum QuestScriptCommand
    {
        NONE = 0,
        END,
        START,
        FINISH,
        WAIT_CAPTION,
        WAIT_FLAG,
        IF,
        GOTO,
        LINKED_QUEST,
        GIVE_ITEM,
        DEL_QUEST_ITEM,
        GET_TOTAL_COUNT,
        SET_EMPTY_TOTAL_COUNT,
        LABEL
    }
}
