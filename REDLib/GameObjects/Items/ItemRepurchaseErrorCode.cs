/*
 * Result code for buying back an item; defines only the no-error value.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemRepurchaseErrorCode : ushort
    {
        NC_ITEM_REPURCHASE_ERR_NONE = 0x0341
    }
}
