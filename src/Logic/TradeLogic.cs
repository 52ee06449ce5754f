/*
 * Routes trade requests from a character to the controller that runs them. NPC shop buying,
 * selling and repurchasing go to the TradeController in Character.Controller, with a warning
 * logged when none is there. Player-to-player steps go to a PlayerTradeController the same way but
 * return silently without one. Soul stone purchases are handled directly: a cap check, a price
 * check, a Cen deduction, a stats save and two acknowledgements.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Trade;
using REDLib.Debugging;
using ZoneServer.Controllers;
using REDLib.Mathematics;
using ZoneServer.Services;
using REDLib.Networking.Messages.Structures.Soulstone;
using REDLib;

namespace ZoneServer.Logic
{
    internal static class TradeLogic
    {
        internal static void BuyItem(Character Character, ushort ItemID, int Lot)
        {
            // Ensure character is trading
            if(!(Character.Controller is TradeController trade))
            {
                Log.Warn($"'{Character.Name}' tried to buy an item outside of trade");
                return;
            }

            // Synchronize request with the controller
            trade.BuyItem(ItemID, Lot);
        }

        /// <summary>
        /// Lot is narrowed to a byte before it reaches the controller, so only its low eight bits
        /// are kept; for example, 300 arrives as 44.
        /// </summary>
        internal static void SellItem(Character Character, byte InventoryNo, int Lot)
        {
            // Ensure character is trading
            if (!(Character.Controller is TradeController trade))
            {
                Log.Warn($"'{Character.Name}' tried to sell an item outside of trade");
                return;
            }

            // Synchronize request with the controller
            trade.SellItem(InventoryNo, (byte)Lot);
        }

        internal static void RePurchaseItem(Character Character, ushort Handle)
        {
            // Ensure character is trading
            if (!(Character.Controller is TradeController trade))
            {
                Log.Warn($"'{Character.Name}' tried to repurchase an item outside of trade");
                return;
            }

            // Synchronize request with the controller
            trade.RePurchaseItem(Handle);
        }

        /// <summary>
        /// A purchase that would exceed the cap returns with no reply. Example: with 3 stones held,
        /// a cap of 7 and a count of 5, the total of 8 exceeds 7 and the request is dropped.
        /// </summary>
        internal static void BuyHPStone(Character character, int count)
        {
            if (character.Stats.CurrentHPStones + count > character.Stats.CurrentMaxHPStones)
            {
                return;
            }

            // Example: a stone price of 100 and a count of 4 give 400. With only 300 Cen, the
            // BUYFAIL reply is sent and nothing changes.
            var price = (character.Parameters.HPStonePrice * count);

            if (price > character.Cen)
            {
                new PROTO_NC_SOULSTONE_BUYFAIL_ACK(0).Send(character);
                return;
            }

            // A zero price skips the Cen change, so free stones still reach the increment, save
            // and replies below.
            if (price > 0)
            {
                CharacterService.ChangeCen(character, character.Cen - price);
            }

            character.Stats.CurrentHPStones += count;

            // The new count is saved, then reported in the HP acknowledgement, followed by the
            // shared soul stone success code.
            CharacterService.SaveStats(character);

            new PROTO_NC_SOULSTONE_HP_BUY_ACK(character.Stats.CurrentHPStones)
                .Send(character);

            new PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode.SOULSTONE_BUY_SUCCESS)
                .Send(character);
        }

        /// <summary>
        /// Mirrors BuyHPStone step for step, using the SP count, cap, price and acknowledgement.
        /// </summary>
        internal static void BuySPStone(Character character, int count)
        {
            if (character.Stats.CurrentSPStones + count > character.Stats.CurrentMaxSPStones)
            {
                return;
            }

            var price = (character.Parameters.SPStonePrice * count);

            if (price > character.Cen)
            {
                new PROTO_NC_SOULSTONE_BUYFAIL_ACK(0).Send(character);
                return;
            }

            if (price > 0)
            {
                CharacterService.ChangeCen(character, character.Cen - price);
            }

            character.Stats.CurrentSPStones += count;

            CharacterService.SaveStats(character);

            new PROTO_NC_SOULSTONE_SP_BUY_ACK(character.Stats.CurrentSPStones)
                .Send(character);

            new PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode.SOULSTONE_BUY_SUCCESS)
                .Send(character);
        }

        /// <summary>
        /// An unknown handle, or one that is not a Character on the requester's map, is ignored
        /// without a reply.
        /// </summary>
        internal static void RequestTrade(Character requester, ushort requestedHandle)
        {
            // Find requested character
            if (!(MapService.FindObject(requester.Position.Map, requestedHandle) is Character requested)) return;

            // Ensure both characters are able to trade
            if(requester.IsTrading || requester.IsGuildStorageOpen || requester.IsStorageOpen ||
               requested.IsTrading || requested.IsGuildStorageOpen || requested.IsStorageOpen ||
               requested.State == GameObjectState.Dead ||
               requested.State == GameObjectState.Dead_2 ||
               Vector2.Distance((Vector2)requester.Position, (Vector2)requested.Position) > 75f)
            {
                // A busy side, a dead target, or a gap of more than 75 units between the two 2D
                // positions all get this same refusal.
                new PROTO_NC_TRADE_PROPOSENO_ACK().Send(requester);
                return;
            }

            // Create new trade controller
            new PlayerTradeController(requester, requested);
        }

        internal static void AcceptTrade(Character character)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            trade.Accept();
        }

        internal static void RejectTrade(Character character)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            trade.Reject();
        }

        /// <summary>
        /// Unlike Accept and Reject, Cancel and the calls below pass the acting character along to
        /// the controller.
        /// </summary>
        internal static void CancelTrade(Character character)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            trade.Cancel(character);
        }

        internal static void AddItem(Character character, byte invSlot)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            // Retrieves item at the given inventory slot
            var itemObject = character.GetInventory(InventoryType.Inventory).GetItem(invSlot);

            // The item comes from the regular inventory. An empty slot gets an upboard failure
            // reply instead of reaching the controller.
            if (itemObject == null)
            {
                new PROTO_NC_TRADE_UPBOARDFAIL_ACK().Send(character);
                return;
            }

            trade.AddItem(character, itemObject);
        }

        internal static void RemoveItem(Character character, byte tradeSlot)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            // Retrieves item at the given trade slot
            var itemObject = character.GetInventory(InventoryType.Trading).GetItem(tradeSlot);

            // Removal looks in the Trading inventory by trade slot, and an empty slot is ignored
            // without a reply.
            if (itemObject == null)
            {
                return;
            }

            trade.RemoveItem(character, itemObject);
        }

        internal static void ChangeMoney(Character character, long amount)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            // The offer is capped at the character's current Cen; for example, 1000 requested with
            // 600 held becomes 600.
            amount = System.Math.Min(amount, character.Cen);

            trade.ChangeMoney(character, amount);
        }

        internal static void LockTrade(Character character)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            trade.Lock(character);
        }

        internal static void ApproveTrade(Character character)
        {
            // Ensure character is trading with a character
            if (!(character.Controller is PlayerTradeController trade))
            {
                return;
            }

            trade.Approve(character);
        }
    }
}
