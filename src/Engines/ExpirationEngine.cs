/*
 * Deletes time-limited items for every online character on each call. In the normal, equipped and
 * premium inventories, it scans items with a positive RealDeleteTime. Each item reporting
 * IsExpired is removed from its inventory, deleted through ItemService and announced to the owner.
 * An equipped item also triggers unequip and equip-change messages plus a stat recalculation. A
 * premium item in slot 0 first hands the active mini house to the item with ID 31000.
 */
using REDLib;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Platform;
using System.Linq;
using ZoneServer.Logic;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class ExpirationEngine : IEngine
    {
        public void Main(long now)
        {
            foreach (Character Character in CharacterService.CharactersOnline)
            {
                // Items whose RealDeleteTime is 0 or less never expire here.
                foreach(ItemInstance InventoryItem in Character.GetInventory(InventoryType.Normal).Items.Filter(x => x.RealDeleteTime > 0))
                {
                    if (InventoryItem.IsExpired)
                    {
                        InventoryItem.Inventory.RemoveItem(InventoryItem);
                        ItemService.Delete(InventoryItem);

                        // The message is built after removal and deletion, using the item's own
                        // slot and state on both sides.
                        PROTO_NC_ITEM_CELLCHANGE_CMD ItemRemoved = new PROTO_NC_ITEM_CELLCHANGE_CMD(InventoryItem.InventoryNo, InventoryItem.GetState(), InventoryItem.InventoryNo, InventoryItem.GetState(), null);
                        ItemRemoved.Send(Character);
                    }
                }

                foreach (ItemInstance EquippedItem in Character.GetInventory(InventoryType.Equip).Items.Filter(x => x.RealDeleteTime > 0))
                {
                    if (EquippedItem.IsExpired)
                    {
                        EquippedItem.Inventory.RemoveItem(EquippedItem);
                        ItemService.Delete(EquippedItem);

                        PROTO_NC_BRIEFINFO_UNEQUIP_CMD Unequipped = new PROTO_NC_BRIEFINFO_UNEQUIP_CMD(Character, EquippedItem.InventoryNo);
                        // The unequip notice is built from the character and the freed slot
                        // number.
                        Unequipped.Send(Character);

                        PROTO_NC_ITEM_EQUIPCHANGE_CMD EquipChange = new PROTO_NC_ITEM_EQUIPCHANGE_CMD(0, EquippedItem.GetState(), EquippedItem.InventoryNo);
                        EquipChange.Send(Character);

                        // Stats are recalculated only after the item is gone, so the parameter
                        // update no longer includes its bonuses.
                        StatService.Calculate(Character);
                        StatService.SendParameterUpdate(Character, EquippedItem, 99);
                    }
                }

                foreach (ItemInstance CashItem in Character.GetInventory(InventoryType.Premium).Items.Filter(x => x.RealDeleteTime > 0))
                {
                    if (CashItem.IsExpired)
                    {
                        // Slot 0 of the premium inventory is handled as the active mini house.
                        // First expects an item with ID 31000 in the same inventory, and that book
                        // is made active before the expired item is removed.
                        if(CashItem.InventoryNo == 0)
                        {
                            ItemInstance MiniHouseBook = CashItem.Inventory.Items.First(x => x.Item.ID == 31000);

                            MiniHouseLogic.SetActive(Character, MiniHouseBook.InventoryNo);
                        }

                        CashItem.Inventory.RemoveItem(CashItem);
                        ItemService.Delete(CashItem);

                        PROTO_NC_ITEM_CELLCHANGE_CMD Expired = new PROTO_NC_ITEM_CELLCHANGE_CMD(CashItem.InventoryNo, CashItem.GetState(), CashItem.InventoryNo, CashItem.GetState(), null);
                        Expired.Send(Character);
                    }
                }
            }
        }
    }
}
