/*
 * Kinds of trigger a quest action waits for, stored as one byte.
 */
namespace REDLib.Quests
{
    public enum QuestActionIfType : byte
    {
        IF_KILLED_NPCMOB = 0
    }
}
