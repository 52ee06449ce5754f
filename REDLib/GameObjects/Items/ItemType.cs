namespace REDLib.GameObjects.Items
{
    /// <summary>ItemInfo.shn Type column.</summary>
    public enum ItemType : byte
    {
    }
}
