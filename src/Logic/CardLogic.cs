/*
 * Serves card-collection requests: registering a card from the collection inventory, bookmarking
 * an owned card and claiming a reward. Each method finds its target on the character and returns
 * silently if the lookup fails. Otherwise it calls CardService and then sends an acknowledgement.
 */
using REDLib.Networking.Messages.Structures.Collect;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects;
using ZoneServer.Services;
using System;
using System.Linq;

namespace ZoneServer.Logic
{
    static class CardLogic
    {

        internal static void Register(Character character, Byte slot)
        {
            // An empty slot drops the request with no reply.
            var card = character.GetInventory(InventoryType.CardCollection).GetItem(slot);

            if (card == null)
                return;

            CardService.Register(character, card);

            // Delete card from inventory.
            ItemService.Delete(card);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(slot, ItemState.DeleteCopied, slot, ItemState.DeleteCopied).Send(character, true);

            new PROTO_NC_COLLECT_CARDREGIST_ACK(card).Send(character, true);
        }

        internal static void Favorite(Character character, UInt16 bookmarkSlot, UInt16 cardID)
        {
            var card = character.Cards.FirstOrDefault((c) => c.Card.ID == cardID);

            if (card == null)
                return;

            // The unchecked cast keeps only the low byte, so bookmark slot 256 reaches the service
            // as 0, while the acknowledgement still echoes 256.
            CardService.Favorite(character, card, (Byte)bookmarkSlot);

            new PROTO_NC_COLLECT_BOOKMARK_REGIST_ACK(bookmarkSlot, cardID).Send(character, true);
        }

        internal static void GetReward(Character character, UInt16 rewardID, UInt16 itemID)
        {
            var reward = character.Rewards.FirstOrDefault((r) => r.ID == rewardID);

            // Continues only when the character has no reward with this ID yet.
            if (reward != null)
                return;

            CardService.GetReward(character, rewardID, itemID);

            new PROTO_NC_COLLECT_REWARD_ACK(rewardID).Send(character, true);
        }

    }

}
