namespace REDLib.GameObjects.Effects
{
    /// <summary>Equip sub type of an item (ItemInfo.shn).</summary>
    public enum ISEType : byte
    {
        Accessory = 1,
        Mount = 2
    }
}
