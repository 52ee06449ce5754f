namespace REDLib.GameObjects.Effects
{
    public enum ChargedEffectType : uint
    {
        ChatColorDice = 1
    }
}
