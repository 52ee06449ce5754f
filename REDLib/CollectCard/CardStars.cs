namespace REDLib.CollectCard
{
    /// <summary>A row of CollectCardStarRate.shn: a star count a card of one grade drops with, and its weight.</summary>
    public class CardStars
    {
        public byte Lot { get; set; }
        public ushort DropRate { get; set; }
    }
}
