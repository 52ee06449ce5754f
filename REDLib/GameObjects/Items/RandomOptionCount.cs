namespace REDLib.GameObjects.Items
{
    /// <summary>RandomOptionCount.shn row: the chance (1/1000) that an item gets this many random options.</summary>
    public class RandomOptionCount
    {
        public ushort LimitCount { get; set; }
        public ushort LimitDropRate { get; set; }
    }
}
