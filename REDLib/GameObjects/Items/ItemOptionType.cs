namespace REDLib.GameObjects.Items
{
    /// <summary>nOptionType of an item's option rows (p_Item_SetOption / p_Item_GetOptionAll): every attribute of an owned item the database keeps.</summary>
    public enum ItemOptionType : short
    {
        Strength = 1,
        Endurance = 2,
        Dexterity = 3,
        Intelligence = 4,
        Spirit = 5,
        Aim = 6,
        Evasion = 7,
        CriticalRate = 8,
        MaxHP = 9,

        Lot = 20,
        Upgrade = 21,
        RerollCount = 22,
        DeleteTime = 23,
        MountGrade = 24,
        MountHP = 25,
        CardID = 26,
        CardSerial = 27,
        CardStars = 28
    }
}
