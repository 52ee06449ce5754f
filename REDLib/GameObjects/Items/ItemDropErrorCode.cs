namespace REDLib.GameObjects.Items
{
    public enum ItemDropErrorCode : ushort
    {
        Error = 0x0342
    }
}
