namespace REDLib.GameObjects.Items
{
    /// <summary>Equip slot of an item (ItemInfo Equip column); the cell it takes in the equipment box.</summary>
    public enum ItemSlot : byte
    {
        None = 0,
        Head = 1,
        Face = 5,
        Top = 8,
        Instrument = 9,
        Wrist = 14,
        AccessoryLeft = 15,
        AccessoryRight = 16,
        Belt = 17,
        Lap = 18,
        Purse = 23,
        Portrait = 27
    }
}
