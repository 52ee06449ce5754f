namespace REDLib.MiniHouse
{
    /// <summary>Market category of an item (MarketSearchInfo.shn); All matches every category.</summary>
    public enum MarketSearch : uint
    {
        All = 0
    }
}
