/*
 * Result code for splitting an item stack; defines a single value.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemSplitErrorCode : ushort
    {
        SlotIsntEmpty = 0x0341
    }
}
