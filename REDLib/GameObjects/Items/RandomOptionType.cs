namespace REDLib.GameObjects.Items
{
    /// <summary>RandomOption.shn option type (RandomOptionType): the stat a random option raises.</summary>
    public enum RandomOptionType : uint
    {
        STR = 0,
        END = 1,
        DEX = 2,
        INT = 3,
        SPR = 4,
        Aim = 5,
        Critical = 6,
        Evasion = 11,
        MaxHP = 12
    }
}
