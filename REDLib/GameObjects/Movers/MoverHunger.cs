namespace REDLib.GameObjects.Movers
{
    /// <summary>A mount's hunger rules (MoverHG.shn): its feed, how much it holds and how fast it eats.</summary>
    public class MoverHunger
    {
        public string FeedType { get; set; }
        public ushort RestoreAmount { get; set; }
        public ushort MaxHunger { get; set; }
        public ushort CreateHunger { get; set; }
        public ushort Tick { get; set; }
        public ushort HungerConsumption { get; set; }
    }
}
