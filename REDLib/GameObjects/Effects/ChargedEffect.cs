namespace REDLib.GameObjects.Effects
{
    /// <summary>A premium (charged) item effect as ChargedEffect.shn describes it.</summary>
    public class ChargedEffect
    {
        public ushort Handle { get; set; }
        public string IndxName { get; set; }
        public ushort KeepTimeHour { get; set; }
        public ChargedEffectType EffectType { get; set; }
        public ushort EffectValue { get; set; }
        public byte StateStrength { get; set; }
    }
}
