/*
 * Result codes returned when moving an item between cells or boxes.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemMoveErrorCode : ushort
    {
        MergedSuccesfully = 0x0341,
        Error = 0x0342,
        CannotStoragePermitted = 0x0343,
        MINIHOUSECHANGED = 0x0344
    }
}
