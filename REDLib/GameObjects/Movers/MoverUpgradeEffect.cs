namespace REDLib.GameObjects.Movers
{
    /// <summary>What a mount grade adds (MoverUpgradeEffect.shn, one row per grade).</summary>
    public class MoverUpgradeEffect
    {
        public ushort RunSpeedPlus { get; set; }
        public ushort RecoveryTick { get; set; }
        public ushort HPSPRecovery { get; set; }
        public ushort CastingTimeMin { get; set; }
        public ushort CoolTimeMin { get; set; }
        public string AbStateIndex { get; set; }
        public byte AbStateStrength { get; set; }
    }
}
