/*
 * Result code for selling an item; defines only the no-error value.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemSellErrorCode : ushort
    {
        NC_ITEM_SELL_ERR_NONE = 0x0341
    }
}
