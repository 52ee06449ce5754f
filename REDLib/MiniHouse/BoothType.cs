namespace REDLib.MiniHouse
{
    /// <summary>Low bit of NC_BOOTH_OPEN_REQ: 1 = a booth that sells (visitors buy), 0 = a booth that buys.</summary>
    public enum BoothType : byte
    {
        SearchSell = 0,
        SearchBuy = 1
    }
}
