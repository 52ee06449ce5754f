/*
 * Holds the ushort error code for a failed item unequip.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemUnequipErrorCode : ushort
    {
        Error = 0x0342
    }
}
