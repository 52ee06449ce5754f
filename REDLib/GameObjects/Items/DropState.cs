namespace REDLib.GameObjects.Items
{
    /// <summary>Drop state byte of NC_BRIEFINFO_DROPEDITEM_CMD.</summary>
    public enum DropState : byte
    {
        Dropped = 0,
        NEW_ITEM = 1,
        START_SHINE = 2,
        Start = 3,
        Looting = 4
    }
}
