namespace REDLib.GameObjects
{
    /// <summary>The kinds of gathering in Gather.shn, and the gather answers sent to the client.</summary>
    public enum GatherType : uint
    {
        Digging = 0,
        Harvesting = 1,
        Fishing = 2,
        Gatherable = 2817,
        NoGatherable = 2818
    }
}
