/*
 * Handles a character's mini house and booth actions: pitching and folding the tent, swapping the
 * active mini house, and opening, viewing, trading at, editing, closing and searching booths.
 * Results go back as ack packets with numeric codes, and visible changes are broadcast around the
 * character. PitchTent marks a pitched tent with the Warping state, which FoldTent requires.
 * PitchTent and OpenBooth share a proximity test that also looks for that state on others.
 * RequestPosition adds a character to a booth's OnTheWay list, and EditBooth and CloseBooth detach
 * and notify everyone on it.
 */
using System;
using System.Linq;

using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.MiniHouse;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Booth;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.MiniHouse;
using REDLib.Platform;

using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class MiniHouseLogic
    {
        internal static void PitchTent(Character character)
        {
            // PitchTent sets this state itself, so a repeated request while the tent is up does
            // nothing.
            if (character.State == GameObjectState.Warping) return;

            // A field that disallows mini houses is answered with 2692, and nothing changes.
            if (!character.Position.Map.Map.Field.CanMiniHouse)
            {
                new PROTO_NC_ACT_PITCHTENT_ACK(2692).Send(character);
                return;
            }

            // Pitching is refused within 400 units of any visible NPC, or within 50 units of a
            // visible character already in Warping. For example, an NPC at distance 350 blocks it
            // and one at 401 does not.
            FastList<NPCInstance> npcs = character.VisibleNPCs.Filter((npc) => Vector2.Distance(character.Position, npc.Position) <= 400);
            FastList<Character> chars = character.VisibleCharacters.Filter((ch) => Vector2.Distance(character.Position, ch.Position) <= 50 && ch.State == GameObjectState.Warping);

            if (npcs.Any() || chars.Any())
            {
                new PROTO_NC_ACT_PITCHTENT_ACK(2691).Send(character);
                return;
            }

            // The first HP and SP ticks are scheduled from now using the active mini house's
            // intervals, so character.MiniHouse must already be set.
            character.NextMHHPTick = Time.Milliseconds() + character.MiniHouse.MiniHouse.HPTick;
            character.NextMHSPTick = Time.Milliseconds() + character.MiniHouse.MiniHouse.SPTick;
            character.State = GameObjectState.Warping;
            // Movement stops at the current position so the character stays where the tent is
            // pitched.
            character.AI.StopMovement(character.Position);
            new PROTO_NC_ACT_PITCHTENT_ACK(2689).Send(character);
            new PROTO_NC_ACT_SOMEONEPITCHTENT_CMD(character).Broadcast(character, character.Client);
        }

        internal static void FoldTent(Character character)
        {
            // Only a pitched tent can be folded; any other state is ignored with no reply.
            if (character.State != GameObjectState.Warping) return;

            character.State = GameObjectState.Active;
            character.AI.StopMovement(character.Position);
            new PROTO_NC_ACT_FOLDTENT_ACK(2689).Send(character);
            new PROTO_NC_ACT_SOMEONEFOLDTENT_CMD(character).Broadcast(character, character.Client);
        }

        internal static void SetActive(Character character, byte slot)
        {
            // Slot 0 of the MiniHouse inventory holds the active mini house. Both slot 0 and the
            // requested slot must be occupied, otherwise nothing happens.
            Inventory inv = character.GetInventory(InventoryType.MiniHouse);
            if (!inv.TryGetItem(0, out ItemInstance activeMiniHouse) || !inv.TryGetItem(slot, out ItemInstance newActive)) return;

            // The template is the first Program.MiniHouse entry whose item ID matches the chosen
            // item. With no match, the method returns before any slot is touched.
            var miniHouse = Program.MiniHouse.Values.FirstOrDefault(mh => mh.Item.ID == newActive.Item.ID);
            if (miniHouse == null) return;
            character.MiniHouse = new MiniHouseInstance(miniHouse);

            // The two items swap cells: for example, the item in slot 3 moves to 0 and the old
            // active item moves to 3. Both are then saved.
            newActive.InventoryNo = 0;
            activeMiniHouse.InventoryNo = slot;

            ItemService.Save(activeMiniHouse);
            ItemService.Save(newActive);

            new PROTO_NC_MINIHOUSE_ACTIV_ACK().Send(character);
            // Each cell-change command pairs the two swapped cell numbers with one of the items,
            // so the client redraws both cells.
            new PROTO_NC_ITEM_CELLCHANGE_CMD(newActive.InventoryNo, activeMiniHouse.GetState(), activeMiniHouse.InventoryNo, activeMiniHouse.GetState(), activeMiniHouse).Send(character);

            new PROTO_NC_ITEM_CELLCHANGE_CMD(activeMiniHouse.InventoryNo, newActive.GetState(), newActive.InventoryNo, newActive.GetState(), newActive).Send(character);
            new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.MINIHOUSECHANGED).Send(character);
        }

        internal static void OpenBooth(Character character, BoothType type, string title, FastList<BoothItem> items)
        {
            // OpenBooth needs a field that allows booths; failure code 2645.
            if (!character.Position.Map.Map.Field.CanBooth)
            {
                new PROTO_NC_BOOTH_OPEN_ACK(2645).Send(character);
                return;
            }

            // This is the same proximity rule as PitchTent, and a failure is answered with the
            // pitch-tent ack code 2691.
            FastList<NPCInstance> npcs = character.VisibleNPCs.Filter((npc) => Vector2.Distance(character.Position, npc.Position) <= 400);
            FastList<Character> chars = character.VisibleCharacters.Filter((ch) => Vector2.Distance(character.Position, ch.Position) <= 50 && ch.State == GameObjectState.Warping);

            if (npcs.Any() || chars.Any())
            {
                new PROTO_NC_ACT_PITCHTENT_ACK(2691).Send(character);
                return;
            }

            // A new booth replaces any previous one. A listed item whose Sell-inventory slot is
            // empty is skipped, and each kept entry is linked to its live ItemInstance.
            character.Booth = new Booth(type, character);
            for (int i = 0; i < items.Count; i++)
            {
                BoothItem item = items[i];
                ItemInstance inst = character.GetInventory(InventoryType.Sell).GetItem(item.InventorySlot);

                if (inst == null) continue;

                item.Item = inst;
                character.Booth.Items.Add(item);
            }

            // The character enters Trading mode, and the mini house title shows the booth title.
            character.ChangeMode(GameObjectState.Trading);
            character.MiniHouse.Title = title;

            new PROTO_NC_BOOTH_OPEN_ACK(2625).Send(character);
            new PROTO_NC_BOOTH_SOMEONEOPEN_CMD(character).Broadcast(character, character.Client);
        }

        internal static void EnterBooth(Character character, ushort handle)
        {
            // "as Character" gives null for an object that is not a character, so the
            // null-conditional check covers both a missing and a wrong-typed target without a
            // reply.
            Character tgt = MapService.FindObject(character.Position.Map, handle) as Character;
            if (tgt?.Booth == null) return;

            // A SearchBuy booth is answered with the sell-entry ack and a SearchSell booth with
            // the buy-entry ack. The viewer's own map decides 2645 or 2625.
            if (tgt.Booth.Type == BoothType.SearchBuy)
            {
                if (!character.Position.Map.Map.Field.CanBooth)
                {
                    new PROTO_NC_BOOTH_ENTRY_SELL_ACK(2645, tgt.Booth).Send(character);
                    return;
                }
                new PROTO_NC_BOOTH_ENTRY_SELL_ACK(2625, tgt.Booth).Send(character);
            }
            if (tgt.Booth.Type == BoothType.SearchSell)
            {
                if (!character.Position.Map.Map.Field.CanBooth)
                {
                    new PROTO_NC_BOOTH_ENTRY_BUY_ACK(2645, tgt.Booth).Send(character);
                    return;
                }
                new PROTO_NC_BOOTH_ENTRY_BUY_ACK(2625, tgt.Booth).Send(character);
            }
        }

        internal static void Refresh(Character character, ushort handle)
        {
            Character tgt = MapService.FindObject(character.Position.Map, handle) as Character;
            if (tgt?.Booth == null) return;

            // The branching and codes match EnterBooth, but these send the refresh acks.
            if (tgt.Booth.Type == BoothType.SearchBuy)
            {
                if (!character.Position.Map.Map.Field.CanBooth)
                {
                    new PROTO_NC_BOOTH_REFRESH_SELL_ACK(2645, tgt.Booth).Send(character);
                    return;
                }
                new PROTO_NC_BOOTH_REFRESH_SELL_ACK(2625, tgt.Booth).Send(character);
            }
            if (tgt.Booth.Type == BoothType.SearchSell)
            {
                if (!character.Position.Map.Map.Field.CanBooth)
                {
                    new PROTO_NC_BOOTH_REFRESH_BUY_ACK(2645, tgt.Booth).Send(character);
                    return;
                }
                new PROTO_NC_BOOTH_REFRESH_BUY_ACK(2625, tgt.Booth).Send(character);
            }
        }

        internal static void BoothTrade(Character character, ushort handle, byte slot, ushort lot)
        {
            Character tgt = MapService.FindObject(character.Position.Map, handle) as Character;

            // The one slot number has two meanings. Here it is the owner's booth slot, while
            // sellItem is the visitor's own Sell-inventory item at that same number.
            BoothItem item = tgt?.Booth?.Items.First(i => i.BoothSlot == slot);
            ItemInstance sellItem = character.GetInventory(InventoryType.Sell).GetItem(slot);

            // The trade goes on only for a listed item in a SearchBuy booth, or for a SearchSell
            // booth when the visitor holds an item in that slot. Anything else returns silently.
            if ((item == null || tgt.Booth.Type != BoothType.SearchBuy) && (tgt?.Booth?.Type != BoothType.SearchSell || sellItem == null)) return;

            if (item != null && tgt.Booth.Type == BoothType.SearchBuy)
            {
                // The error codes are 2631 when the listing has no stock, 2632 when more is asked
                // than remains, 2633 when the buyer has no empty Sell cell, and 2634 when the
                // buyer lacks Cen.
                if (item.Item.Lot <= 0)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2631).Send(character);
                    return;
                }
                if (lot > item.Item.Lot)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2632).Send(character);
                    return;
                }
                if (character.GetInventory(InventoryType.Sell).EmptyCellCount <= 0)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2633).Send(character);
                    return;
                }

                // For example, lot 3 at UnitCost 150 gives cost 450, which is checked against the
                // buyer's Cen.
                long cost = lot * item.UnitCost;

                if (cost > character.Cen)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2634).Send(character);
                    return;
                }

                item.Item.Lot -= (byte)lot;

                // A stackable item (MaxLot above 1) is duplicated, so the buyer gets a new
                // instance while the owner's stack keeps the remainder. A non-stackable item is
                // handed over as the same instance.
                ItemInstance give = item.Item;
                if (give.Item.MaxLot > 1) give = give.Duplicate();
                // A used-up listing leaves both the booth and the owner's inventory, and the
                // owner's cell is reported empty. Otherwise the cell is redrawn with the stack
                // that remains.
                if (item.Item.Lot <= 0)
                {
                    tgt.Booth.Items.Remove(item);
                    item.Item.Inventory.RemoveItem(item.Item);

                    new PROTO_NC_ITEM_CELLCHANGE_CMD(item.Item.InventoryNo, item.Item.GetState(), item.Item.InventoryNo, item.Item.GetState(), null).Send(tgt);
                }
                else new PROTO_NC_ITEM_CELLCHANGE_CMD(item.Item.InventoryNo, item.Item.GetState(), item.Item.InventoryNo, item.Item.GetState(), item.Item).Send(tgt);
                // This runs only for a duplicated stack. The copy's Key is reset before Give
                // stores it, and the owner's original is saved with its remainder or deleted when
                // used up.
                if (give != item.Item)
                {
                    give.Key = 0;
                    if (item.Item.Lot > 0) ItemService.Save(item.Item);
                    else ItemService.Delete(item.Item);
                }

                // The owner gains and the buyer loses the same cost; only the buyer's balance was
                // checked.
                CharacterService.ChangeCen(tgt, tgt.Cen + cost);
                CharacterService.ChangeCen(character, character.Cen - cost);

                ItemService.Give(give, (byte)lot, character, InventoryType.Sell);

                // The owner's client gets the lot that remains in this booth slot.
                new PROTO_NC_BOOTH_BUYREFRESH_CMD(slot, (ushort)item.Item.Lot).Send(tgt);
            }

            if (sellItem != null && tgt.Booth.Type == BoothType.SearchSell)
            {
                // The owner's buy request is matched by item ID, not by the slot number.
                BoothItem buyItem = tgt.Booth.Items.First(i => i.Item.Item.ID == sellItem.Item.ID);
                if (buyItem == null)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2628).Send(character);
                    return;
                }
                // The amount may exceed neither the owner's remaining wanted total nor the
                // seller's stack, code 2632.
                if (lot > buyItem.TotalLot || lot > sellItem.Lot)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2632).Send(character);
                    return;
                }

                long cost = lot * buyItem.UnitCost;

                // 2650 is sent when the booth owner cannot pay.
                if (cost > tgt.Cen)
                {
                    new PROTO_NC_BOOTH_ITEMTRADE_ACK(2650).Send(character);
                    return;
                }

                // Both the seller's stack and the owner's wanted total shrink by the lot. A
                // request that is fully filled leaves the booth.
                sellItem.Lot -= (byte)lot;
                buyItem.TotalLot -= (byte)lot;

                if (buyItem.TotalLot <= 0) tgt.Booth.Items.Remove(buyItem);

                // The same duplicate-or-hand-over rule as the buy branch applies, here to the
                // seller's item, and the seller's own cell is redrawn.
                ItemInstance give = sellItem;
                if (give.Item.MaxLot > 1) give = give.Duplicate();
                if (sellItem.Lot <= 0)
                {
                    sellItem.Inventory.RemoveItem(sellItem);

                    new PROTO_NC_ITEM_CELLCHANGE_CMD(sellItem.InventoryNo, sellItem.GetState(), sellItem.InventoryNo, sellItem.GetState(), null).Send(character);
                }
                else new PROTO_NC_ITEM_CELLCHANGE_CMD(sellItem.InventoryNo, sellItem.GetState(), sellItem.InventoryNo, sellItem.GetState(), sellItem).Send(character);
                if (give != sellItem)
                {
                    give.Key = 0;
                    if (sellItem.Lot > 0) ItemService.Save(sellItem);
                    else ItemService.Delete(sellItem);
                }

                // The seller is paid and the owner charged the same cost, and the goods go into
                // the owner's Sell inventory.
                CharacterService.ChangeCen(character, character.Cen + cost);
                CharacterService.ChangeCen(tgt, tgt.Cen - cost);

                ItemService.Give(give, (byte)lot, tgt, InventoryType.Sell);

                new PROTO_NC_BOOTH_BUYREFRESH_CMD(buyItem.BoothSlot, (ushort)buyItem.TotalLot).Send(tgt);
            }

            // The success ack 2625 is reached only when a branch ran through, because each failure
            // above returns first.
            new PROTO_NC_BOOTH_ITEMTRADE_ACK(2625).Send(character);
        }

        internal static void EditBooth(Character character)
        {
            // Each character heading to this booth has its OnTheWayTo cleared. Otherwise it would
            // still point at this booth after the list is emptied.
            for (int i = character.Booth.OnTheWay.UpperBound; i >= 0; i--)
                character.Booth.OnTheWay[i].OnTheWayTo = null;

            // The closed notice goes to the whole OnTheWay list at once, so it has to be sent
            // before Clear empties that list.
            new PROTO_NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD(character.Handle).Send(character.Booth.OnTheWay.ToArray());
            character.Booth.OnTheWay.Clear();

            // The items and Trading mode are kept, and only the flag and title change for interior
            // editing.
            character.Booth.IsRepairing = true;
            character.MiniHouse.Title = Program.Script["BoothInterior"];

            new PROTO_NC_BOOTH_INTERIORSTART_ACK().Send(character);
            new PROTO_NC_BOOTH_SOMEONEINTERIORSTART_CMD(character.Handle, character.MiniHouse.Title).Broadcast(character);
        }

        internal static void CloseBooth(Character character)
        {
            // The followers are detached and notified as in EditBooth, and then the booth and its
            // items are dropped.
            for (int i = character.Booth.OnTheWay.UpperBound; i >= 0; i--)
                character.Booth.OnTheWay[i].OnTheWayTo = null;

            new PROTO_NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD(character.Handle).Send(character.Booth.OnTheWay.ToArray());
            character.Booth.OnTheWay.Clear();

            character.Booth.Items?.Clear();
            character.Booth = null;

            character.ChangeMode(GameObjectState.Active);
            character.MiniHouse.Title = "";

            new PROTO_NC_BOOTH_CLOSE_ACK(2625).Send(character);
            new PROTO_NC_BOOTH_SOMEONECLOSE_CMD(character).Broadcast(character, character.Client);
        }

        internal static void FindBooth(Character character, MarketSearch category, bool myClassOnly, bool isOpenRequest)
        {
            try
            {
                // Only the requester's current map is searched. A booth qualifies if any of its
                // items matches the category, where All matches every item, and, when myClassOnly
                // is set, the character can use that item.
                FastList<Booth> booths = character.Position.Map.ActiveBooths.Filter(
                    (b) => b.Items.Exists(
                        (i) => (category == MarketSearch.All || i.Item.Item.MarketCategory == category) &&
                        (!myClassOnly || character.CanUseItem(i.Item.Item))));

                FastList<BoothItem> items = new FastList<BoothItem>();
                // The same filter runs again to collect only the matching items from the
                // qualifying booths.
                for (int i = 0; i < booths.Count; i++) items.AddRange(booths[i].Items.Filter(
                        (item) => (category == MarketSearch.All || item.Item.Item.MarketCategory == category) &&
                        (!myClassOnly || character.CanUseItem(item.Item.Item))));

                new PROTO_NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK(12744, items).Send(character);
            }
            catch (Exception ex)
            {
                // Any exception is logged and answered with 12745 and no list, in place of 12744.
                Log.Error(ex);
                new PROTO_NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK(12745, null).Send(character);
                return;
            }
        }

        internal static void RequestPosition(Character character, ushort ownerHandle)
        {
            try
            {
                // The direct cast makes an object that is not a character throw, and that lands in
                // the catch as 12745.
                Character owner = (Character)MapService.FindObject(character.Position.Map, ownerHandle);
                // A missing owner or one without a booth is reported to the requester as a closed
                // booth.
                if (owner?.Booth == null)
                {
                    new PROTO_NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD(ownerHandle).Send(character);
                    return;
                }

                // The link goes both ways so that EditBooth and CloseBooth can later notify this
                // character and clear OnTheWayTo.
                character.OnTheWayTo = owner.Booth;
                owner.Booth.OnTheWay.Add(character);
                new PROTO_NC_BOOTH_SEARCH_BOOTH_POSITION_ACK(12744, owner).Send(character);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                new PROTO_NC_BOOTH_SEARCH_BOOTH_POSITION_ACK(12745, null).Send(character);
                return;
            }
        }
    }
}
