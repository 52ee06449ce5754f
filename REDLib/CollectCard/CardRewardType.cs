/*
 * Kind of a card reward, as held in CardReward.Type.
 */
namespace REDLib.CollectCard
{
    public enum CardRewardType
    {
    }
}
