namespace REDLib.CollectCard
{
    /// <summary>A row of CollectCardReward.shn: the item given once enough cards are collected.</summary>
    public class CardReward
    {
        public ushort ID { get; set; }
        public CardRewardType Type { get; set; }
        public ushort CardLot { get; set; }
        public string ItemIndx { get; set; }
        public byte RewardLot { get; set; }
    }
}
