/*
 * Grants a character an item bought with friend points, by character name and item index name. Lot
 * copies go into the cash inventory; each changed cell is sent to the owner and saved in the
 * background. A failed lookup or a rejected add returns without any reply.
 */
using REDLib.Collections;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Friend;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Threading;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class FriendLogic
    {
        internal static void UseFriendPoints(string charName, ushort friendPoints, string indxName, int lot)
        {
            if (!CharacterService.TryGetCharacter(charName, out var character))
                return;

            if (!Program.ItemIDs.TryGetValue(indxName, out ushort IDx))
                return;

            if (!Program.ItemInfo.TryGetValue(IDx, out REDLib.GameObjects.Items.Item item))
                return;

            var itemInstance = new REDLib.GameObjects.Items.ItemInstance(item) { Owner = character };

            if (!character.GetInventory(InventoryType.Cash).AddItem(itemInstance, lot, out FastList<ItemInstance> touchedItems))
                return;

            for (int i = touchedItems.GetUpperBound(); i >= 0; --i)
            {
                var touchedItem = touchedItems[i];

                new PROTO_NC_ITEM_CELLCHANGE_CMD(touchedItem.InventoryNo, touchedItem.GetState(), touchedItem.InventoryNo, touchedItem.GetState(), touchedItem).Send(character);

                // Saves run on the thread pool; each closure keeps its own touchedItem because the
                // variable is declared inside the loop.
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(touchedItem));
            }

            // The reply carries the points spent, the item ID and the lot as a byte.
            new PROTO_NC_FRIEND_UES_FRIEND_POINT_ACK(14016, friendPoints, item.ID, (byte)lot).Send(character);
        }
    }
}
