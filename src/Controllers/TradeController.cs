/*
 * Handles one player's dealings with one NPC: opening the shop window or storage that matches the
 * NPC role, and buying, selling and buying back items. Sold items move into the TEMP_INVEN
 * inventory, which serves as the buy-back list that RePurchaseItem draws from and that BeginTrade
 * resends when a shop opens. Each transaction checks prices and funds, moves the items, changes
 * Cen, Fame and GambleCoin through CharacterService, then sends cell updates and an ack to the
 * client, queues item saves on the thread pool, and sends a log record to the game-log server.
 * EndTrade detaches the controller and puts a plain DefaultController back on the character.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.NPC;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Menu;
using REDLib.Threading;

using ZoneServer.Services;

namespace ZoneServer.Controllers
{
    /// <summary>
    /// Handles trade between a player and an NPC.
    /// </summary>
    class TradeController : DefaultController
    {
        /// <summary>
        /// The character and NPC are fixed at construction; every method acts on this one pair.
        /// </summary>
        private readonly Character Character;
        private readonly NPCInstance NPC;

        public TradeController(Character Character, NPCInstance NPC)
        {
            this.Character      = Character;
            this.NPC            = NPC;
        }

        public void BeginTrade()
        {
            // Only the ITEM and BANK roles open anything; any other role makes BeginTrade do
            // nothing.
            switch (NPC.Role)
            {
                case NPCRole.ITEM:
                {
                    // RoleArg is lowercased before matching, so "Weapon" also matches. An
                    // unrecognised RoleArg sends nothing.
                    switch (NPC.RoleArg.ToLower())
                    {
                        case "weapontitle":
                        {
                            new PROTO_NC_MENU_SHOPOPENTABLE_ITEM_CMD(NPC).Send(Character);
                            break;
                        }

                        case "item":
                        case "guild":
                        {
                            new PROTO_NC_MENU_SHOPOPENTABLE_ITEM_CMD(NPC).Send(Character);

                            // Item, guild and weapon shops also resend the buy-back list when
                            // TEMP_INVEN holds anything, so earlier sales stay repurchasable when
                            // the shop is reopened.
                            if (Character.GetInventory(InventoryType.TEMP_INVEN).Items.Count > 0)
                            {
                                new PROTO_NC_ITEM_SELL_ITEM_LIST_CMD(Character.GetInventory(InventoryType.TEMP_INVEN)).Send(Character);
                            }

                            break;
                        }

                        case "weapon":
                        {
                            new PROTO_NC_MENU_SHOPOPENTABLE_WEAPON_CMD(NPC).Send(Character);

                            if (Character.GetInventory(InventoryType.TEMP_INVEN).Items.Count > 0)
                            {
                                new PROTO_NC_ITEM_SELL_ITEM_LIST_CMD(Character.GetInventory(InventoryType.TEMP_INVEN)).Send(Character);
                            }

                            break;
                        }

                        case "soulstone":
                        {
                            new PROTO_NC_MENU_SHOPOPENSOULSTONE_CMD(Character).Send(Character);
                            break;
                        }

                        case "skill":
                        {
                            new PROTO_NC_MENU_SHOPOPENTABLE_SKILL_CMD(NPC).Send(Character);
                            break;
                        }
                    }
                    break;
                }

                case NPCRole.BANK:
                {
                    // Sends one storage message for each page index from 0 to 3, then marks
                    // storage as open.
                    for (ushort Indx = 0; Indx < 4; Indx++)
                    {
                        new PROTO_NC_MENU_OPENSTORAGE_CMD(Character, Indx).Send(Character);
                    }

                    Character.IsStorageOpen = true;
                    break;
                }
            }
        }

        public void BuyItem(ushort ItemID, int Lot)
        {
            if (!Program.ItemInfo.TryGetValue(ItemID, out Item Item))
            {
                Log.Warn(string.Format("'{0}' tried to buy an item that doesn't exist.", Character.Name));
                return;
            }

            // A zero or negative lot is ignored without an ack.
            if (Lot <= 0)
            {
                return;
            }

            long Cen;
            int  Fame;
            int  GBCoin;

            try
            {
                // The multiplication is checked so that an overflow aborts the purchase instead of
                // wrapping. BuyPrice is widened to long first, but Fame and GBCoin stay int; e.g.
                // BuyFame 100000 × Lot 30000 = 3,000,000,000 exceeds int.MaxValue and returns
                // here.
                checked
                {
                    Cen    = (long)Item.BuyPrice * Lot;
                    Fame   = Item.BuyFame        * Lot;
                    GBCoin = Item.BuyGBCoin      * Lot;
                }
            }
            catch (OverflowException)
            {
                return;
            }

            // A total Cen of 0 or less rejects the purchase, even when the item is priced in Fame
            // or GBCoin. Otherwise the player must afford all three totals.
            if (Cen <= 0                 ||
                Character.Cen       < Cen       ||
                Character.Fame      < Fame      ||
                Character.GambleCoin < GBCoin)
            {
                return;
            }

            ItemInstance Instance = ItemService.Instantiate(Item, false, false);
            Instance.Owner        = Character;

            // The item is added before any currency is taken, so a failed add charges nothing and
            // only sends the error ack.
            if (!Character.GetInventory(InventoryType.INVEN).AddItem(Instance, Lot, out FastList<ItemInstance> Items))
            {
                new PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode.NC_ITEM_BUY_ERR_INVEN_ADD_FAIL).Send(Character);
                return;
            }

            // The Change calls receive the new totals (current minus cost). Fame and GambleCoin
            // are touched only when their cost is positive.
            if (Cen > 0)
            {
                CharacterService.ChangeCen(Character, Character.Cen - Cen);
            }
            if (Fame > 0)
            {
                CharacterService.ChangeFame(Character, Character.Fame - Fame);
            }
            if (GBCoin > 0)
            {
                CharacterService.ChangeGambleCoin(Character, Character.GambleCoin - GBCoin);
            }

            foreach (ItemInstance TItem in Items)
            {
                new PROTO_NC_ITEM_CELLCHANGE_CMD(TItem.InventoryNo, TItem.GetState(), TItem.InventoryNo, TItem.GetState(), TItem)
                    .Send(Character);

                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(TItem));
            }

            // Title progress is credited with the lot that was bought, not the number of inventory
            // entries.
            CharacterTitleService.BuyNPC(Character, Lot);

            // Send the purchase to the WorldManager.
            new PROTO_NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD(Character.Name, Cen).SendLocal(Program.ServerInstance.WMServer);

            new PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode.NC_ITEM_BUY_ERR_NONE).Send(Character);
            // The log record carries the new instance's key, the item ID and the Cen spent.
            new PROTO_NC_LOG_GAME_DATA_TYPE_0(GameLogType.BUY_ITEM_FROM_NPC, Character.CharNo, Character.MapIndx, Character.Position.X, Character.Position.Y, Character.Position.D.ToDirectionByte(), 0, 0, Instance.Key, Instance.Item.ID, 0, 0, Cen).SendLocal(Program.ServerInstance.GameLogServer);
        }

        public void SellItem(byte Slot, byte Lot)
        {
            // Returns without an ack when the slot is empty, when the item's binding forbids
            // selling, or when more is asked for than the stack holds.
            ItemInstance Item = Character.GetInventory(InventoryType.INVEN).GetItem(Slot);
            if (Item == null || Item.Item.Binding.NoSell || Lot > Item.Lot)
            {
                return;
            }

            // A lot of 0 gives a Cen of 0 and returns here, as does any item whose SellPrice is 0
            // or less.
            long Cen = Item.Item.SellPrice * Lot;
            if (Cen <= 0)
            {
                return;
            }

            // The item leaves INVEN first; each branch below then decides where the sold and the
            // kept parts go.
            Item.Inventory.RemoveItem(Item);

            // Whole stack sold: the client's cell is cleared, and the same instance, with its key,
            // moves to TEMP_INVEN.
            if (Item.Lot - Lot <= 0)
            {
                new PROTO_NC_ITEM_CELLCHANGE_CMD(Item.InventoryNo, ItemState.IS000, Item.InventoryNo, ItemState.IS000, null)
                    .Send(Character);
                
                if (Character.GetInventory(InventoryType.TEMP_INVEN).AddItem(Item, Item.Lot, out FastList<ItemInstance> _))
                {
                    new PROTO_NC_ITEM_SELL_ITEM_INSERT_CMD(Item).Send(Character);
                }

                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(Item));
            }
            else
            {
                // Partial sale: e.g. a stack of 20 selling 5 keeps 15 and goes straight back into
                // the Items collection with its InventoryNo unchanged, while a 5-lot copy goes to
                // TEMP_INVEN.
                Item.Lot -= Lot;
                Character.GetInventory(InventoryType.INVEN).Items.Add(Item);

                ItemInstance NewItem = Item.Duplicate();

                // The copy's Key is reset to 0 so it does not share the original's key.
                NewItem.Key = 0;
                NewItem.Lot = Lot;

                new PROTO_NC_ITEM_CELLCHANGE_CMD(Item.InventoryNo, ItemState.IS000, Item.InventoryNo, ItemState.IS000, Item)
                    .Send(Character);

                if (Character.GetInventory(InventoryType.TEMP_INVEN).AddItem(NewItem, Lot, out FastList<ItemInstance> _))
                {
                    new PROTO_NC_ITEM_SELL_ITEM_INSERT_CMD(NewItem).Send(Character);
                }

                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(NewItem));
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(Item));
            }

            // Cen is credited only after the item has been moved, so an early return above never
            // pays anything.
            if (Cen > 0)
            {
                CharacterService.ChangeCen(Character, Character.Cen + Cen);
            }

            CharacterTitleService.SellNPC(Character, Lot);

            new PROTO_NC_ITEM_SELL_ACK(ItemSellErrorCode.NC_ITEM_SELL_ERR_NONE).Send(Character);
            // The log uses the key of the sold-from instance, which in a partial sale is the stack
            // that stays in INVEN.
            new PROTO_NC_LOG_GAME_DATA_TYPE_0(GameLogType.SELL_ITEM_TO_NPC, Character.CharNo, Character.MapIndx, Character.Position.X, Character.Position.Y, Character.Position.D.ToDirectionByte(), 0, 0, Item.Key, Item.Item.ID, 0, 0, Cen).SendLocal(Program.ServerInstance.GameLogServer);
        }

        public void RePurchaseItem(ushort Handle)
        {
            // The handle is truncated to a byte for the TEMP_INVEN lookup, e.g. 0x0103 looks up
            // slot 3.
            ItemInstance Item = Character.GetInventory(InventoryType.TEMP_INVEN).GetItem((byte)Handle);
            if (Item == null)
            {
                return;
            }

            // Buying back costs the stack's SellPrice times its lot in Cen, which is what selling
            // paid, plus Fame and GBCoin at the item's buy rates.
            long Cen    = Item.Item.SellPrice   * Item.Lot;
            int  Fame   = Item.Item.BuyFame     * Item.Lot;
            int  GBCoin = Item.Item.BuyGBCoin   * Item.Lot;

            if (Cen <= 0                 ||
                Character.Cen       < Cen || 
                Character.Fame      < Fame ||
                Character.GambleCoin < GBCoin)
            {
                return;
            }

            // The item leaves TEMP_INVEN before the add. If the add fails, it is put straight back
            // into TEMP_INVEN's Items and nothing is charged.
            Item.Inventory.RemoveItem(Item);

            if (!Character.GetInventory(InventoryType.INVEN).AddItem(Item, Item.Lot, out FastList<ItemInstance> Items))
            {
                new PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode.NC_ITEM_BUY_ERR_INVEN_ADD_FAIL).Send(Character);
                Character.GetInventory(InventoryType.TEMP_INVEN).Items.Add(Item);
                return;
            }

            if (Cen > 0)
            {
                CharacterService.ChangeCen(Character, Character.Cen - Cen);
            }
            if (Fame > 0)
            {
                CharacterService.ChangeFame(Character, Character.Fame - Fame);
            }
            if (GBCoin > 0)
            {
                CharacterService.ChangeGambleCoin(Character, Character.GambleCoin - GBCoin);
            }

            foreach (ItemInstance TItem in Items)
            {
                new PROTO_NC_ITEM_CELLCHANGE_CMD(TItem.InventoryNo, TItem.GetState(), TItem.InventoryNo, TItem.GetState(), TItem)
                    .Send(Character);

                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(TItem));
            }

            // bought back onto the stacks of the inventory: its own record goes
            if (!Items.Contains(Item))
            {
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Delete(Item));
            }

            // Tells the client to drop the buy-back entry under the same handle it asked for.
            new PROTO_NC_ITEM_SELL_ITEM_DELETE_CMD(Handle).Send(Character);
            new PROTO_NC_ITEM_REPURCHASE_ACK(ItemRepurchaseErrorCode.NC_ITEM_REPURCHASE_ERR_NONE).Send(Character);
        }

        /// <summary>
        /// Removes this controller from ActiveControllers and gives the character a new
        /// DefaultController, which ends the NPC session.
        /// </summary>
        public void EndTrade()
        {
            Character.ActiveControllers.Remove(this);
            Character.Controller = new DefaultController();
        }
    }
}
