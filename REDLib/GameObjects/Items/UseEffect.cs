namespace REDLib.GameObjects.Items
{
    /// <summary>One effect an item has when used (ItemUseEffect.shn).</summary>
    public class UseEffect
    {
        public UseEffectType Type { get; set; }
        public ushort Value { get; set; }
    }
}
