/*
 * Kinds of quest reward; chooses how QuestRewardValue reads its eight bytes.
 */
namespace REDLib.Quests
{
    public enum QuestRewardType : ushort
    {
        EXP = 0,
        MONEY = 1,
        ITEM = 2,
        ABSTATE = 3,
        FAME = 4
    }
}
