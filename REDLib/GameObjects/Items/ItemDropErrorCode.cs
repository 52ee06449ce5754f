/*
 * Result codes answering an item drop: one for success and one for error.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemDropErrorCode : ushort
    {
        Ok = 0x0341,
        Error = 0x0342
    }
}
