/*
 * Result codes for buying an item; soul stone success shares the no-error value.
 */
namespace REDLib.GameObjects.Items
{
    public enum ItemBuyErrorCode : ushort
    {
        NC_ITEM_BUY_ERR_NONE = 0x0341,
        SOULSTONE_BUY_SUCCESS = NC_ITEM_BUY_ERR_NONE,
        NC_ITEM_BUY_ERR_INVEN_ADD_FAIL = 0x0346
    }
}
