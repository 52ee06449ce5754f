/*
 * Kinds of effect a ChargedEffect applies, held in its EffectType.
 */
namespace REDLib.GameObjects.Effects
{
    public enum ChargedEffectType : uint
    {
        ChatColorDice = 1,
        StorageAnywhere = 2
    }
}
