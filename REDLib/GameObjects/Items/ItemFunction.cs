namespace REDLib.GameObjects.Items
{
    /// <summary>ItemInfo.shn function column.</summary>
    public enum ItemFunction : byte
    {
    }
}
