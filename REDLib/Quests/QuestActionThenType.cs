/*
 * Kinds of result a quest action carries out, stored as one byte.
 */
namespace REDLib.Quests
{
    public enum QuestActionThenType : byte
    {
        DROP_ITEMTOPCINVEN = 0
    }
}
