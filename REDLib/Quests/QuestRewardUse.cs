/*
 * Whether a quest reward is given always or only when selected.
 */
namespace REDLib.Quests
{
    public enum QuestRewardUse : ushort
    {
        ALWAYS_REWARD = 0,
        SELECTED_REWARD = 1
    }
}
