using REDLib.Skills;

namespace REDLib.GameObjects.Effects
{
    /// <summary>What an item action does (ItemActionEffect.shn): to whom, which activity, its value and area.</summary>
    public class ItemActionEffect
    {
        public ushort ID { get; set; }
        public ActionTargetType EffectTarget { get; set; }
        public uint EffectTargetValue { get; set; }
        public ActionActivityType EffectActivity { get; set; }
        public uint EffectActivityValue { get; set; }
        public int Value { get; set; }
        public ushort Area { get; set; }
    }
}
