/*
 * Creates item instances, puts them into character inventories, uses and consumes them, and stores
 * them in the database through stored procedures. Instantiate builds an instance with a lot of
 * one, and Give adds it to an inventory and queues a Save for every instance the inventory reports
 * as changed. DecreaseLot and Use change items in play and queue a Save or Delete on the thread
 * pool. Save and Delete both lock the instance, so queued work on the same item runs one call at a
 * time. Card instances are also tracked in CardService.Cards from Instantiate until Delete.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.SQL;
using REDLib.Threading;
using System;
using ZoneServer.AI;

namespace ZoneServer.Services
{
    /// <summary>Makes item instances, gives, uses and uses up items, and keeps them in the World database.</summary>
    internal static class ItemService
    {
        /// <summary>
        /// Result codes sent in PROTO_NC_ITEM_USE_ACK by Use, one for success and one for failure.
        /// </summary>
        private const ushort UseSuccess = 0x0700;
        private const ushort UseFailed = 0x0701;

        /// <summary>
        /// Random options are made only when asked for and the item has an option group. Card data
        /// is added only when asked for and the instance is a card.
        /// </summary>
        internal static ItemInstance Instantiate(Item item, bool withRandomOptions = false, bool withCardInfo = false, string mobIndx = null)
        {
            var instance = new ItemInstance(item) { Lot = 1 };

            if (withRandomOptions && item.RandomOptionGroup != null)
            {
                instance.GenerateRandomOptions();
            }

            if (withCardInfo && instance.IsCard)
            {
                // A null or empty mobIndx, or no card chosen, leaves CardID unset, but the card
                // still gets a serial and is added to CardService.Cards.
                var card = string.IsNullOrEmpty(mobIndx) ? null : CardService.Choose(mobIndx);
                if (card != null)
                {
                    instance.CardID = card.ID;
                }

                instance.Serial = CardService.GenerateSerial();
                CardService.Cards.Add(instance);
            }

            // Stats are computed last, after any random options have been set.
            StatService.Calculate(instance);
            return instance;
        }

        /// <summary>Puts an item (lot of it) into a character's inventory of the given type, tells the client and saves what changed.</summary>
        internal static bool Give(ItemInstance item, int lot, Character character, InventoryType inventoryType)
        {
            // A lot of zero or less is refused, as is a null item or character.
            if (item == null || character == null || lot <= 0)
            {
                return false;
            }

            // Owner is set before the add because Save returns early unless Owner is a Character.
            item.Owner = character;

            // The out list holds the instances the inventory reports as added or changed, and each
            // gets its own cell change and save.
            if (!character.GetInventory(inventoryType).AddItem(item, lot, out FastList<ItemInstance> added))
            {
                Log.Warn($"ItemService::Give -> no room for item {item.Item.ID} x{lot} in {inventoryType} of '{character.Name}'");
                return false;
            }

            for (int i = 0; i < added.Count; i++)
            {
                ItemInstance changed = added[i];
                // The same slot and state are sent as both the source and the destination of the
                // cell change.
                new PROTO_NC_ITEM_CELLCHANGE_CMD(changed.InventoryNo, changed.GetState(), changed.InventoryNo, changed.GetState(), changed).Send(character);
                // The changed variable is declared inside the loop body, so each queued lambda
                // saves its own instance and not the last one.
                ThreadPool.Instance.QueueWorkItem(() => Save(changed));
            }

            return true;
        }

        /// <summary>Uses up one of an item: the item goes when its lot runs out. A null item is ignored.</summary>
        internal static void DecreaseLot(Character character, ItemInstance item)
        {
            if (item == null)
            {
                return;
            }

            // The slot and state are read before the lot changes or the item is removed, so the
            // cell change names the cell the item was in.
            byte slot = item.InventoryNo;
            var state = item.GetState();

            // For example, a lot of 3 becomes 2, the client gets the item, and a save is queued. A
            // lot of 1 or less goes to 0, the item is removed, the client gets an empty cell, and
            // a delete is queued.
            if (item.Lot > 1)
            {
                item.Lot--;
                new PROTO_NC_ITEM_CELLCHANGE_CMD(slot, state, slot, state, item).Send(character);
                ThreadPool.Instance.QueueWorkItem(() => Save(item));
                return;
            }

            item.Lot = 0;
            // Delete checks Contains before removing, so the removal done here is not repeated
            // there.
            item.Inventory?.RemoveItem(item);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(slot, state, slot, state, null).Send(character);
            ThreadPool.Instance.QueueWorkItem(() => Delete(item));
        }

        /// <summary>Uses an item: one with a use skill (or a mount) is cast; else its use function runs, or its charged effect starts.</summary>
        internal static void Use(Character character, ItemInstance item, byte inventoryType)
        {
            if (character == null || item == null)
            {
                return;
            }

            // A use skill or mover comes first. Only a character whose AI is a CharacterAI casts,
            // and no ack is sent on this path.
            if (item.Item.UseSkill != null || item.Item.Mover != null)
            {
                if (character.AI is CharacterAI ai)
                {
                    ai.Cast(item);
                }

                return;
            }

            // The function is looked up by SkillIndx in Program.ItemFunction and invoked with a
            // null target and the character and item as arguments.
            if (!string.IsNullOrEmpty(item.Item.SkillIndx) && Program.ItemFunction.TryGetValue(item.Item.SkillIndx, out var function))
            {
                try
                {
                    function.Invoke(null, new object[] { character, item });
                }
                catch (Exception ex)
                {
                    Log.Error($"ItemService::Use -> {item.Item.SkillIndx} failed for '{character.Name}': {ex}");
                    // When the function throws, the client gets a failure ack and no game log
                    // entry is written.
                    new PROTO_NC_ITEM_USE_ACK(UseFailed, item, inventoryType).Send(character);
                    return;
                }

                new PROTO_NC_ITEM_USE_ACK(UseSuccess, item, inventoryType).Send(character);
                // The game log records position, direction, item key, ID and the lot as it stands
                // after the function ran.
                new PROTO_NC_LOG_GAME_DATA_TYPE_9(GameLogType.ItemUse, character.CharNo, character.MapIndx, (int)character.Position.X, (int)character.Position.Y,
                        character.Position.D.ToDirectionByte(), item.Key, (int)item.Item.ID, (int)item.Lot)
                    .SendLocal(Program.ServerInstance.GameLogServer);
                return;
            }

            var effect = item.Item.ChargedEffect;
            if (effect != null)
            {
                // a chat colour dice is used up by ItemLogic.ChatColorRoll before it comes here
                if (effect.EffectType != ChargedEffectType.ChatColorDice)
                {
                    // Other charged effects lose one lot before the buff starts.
                    DecreaseLot(character, item);
                }

                AbStateService.StartChargedBuff(character, effect);
                new PROTO_NC_ITEM_USE_ACK(UseSuccess, item, inventoryType).Send(character);
                return;
            }

            // This is reached only when the item has no cast, no registered function and no
            // charged effect.
            Log.Warn($"ItemService::Use -> item {item.Item.ID} ('{item.Item.SkillIndx}') of '{character.Name}' has no use");
            new PROTO_NC_ITEM_USE_ACK(UseFailed, item, inventoryType).Send(character);
        }

        /// <summary>Starts the clock of an item that lasts a time from its first equip.</summary>
        internal static void Charge(ItemInstance item)
        {
            // The clock starts only for an effect with a positive KeepTimeHour and when
            // RealDeleteTime is not yet set, so later calls keep the first deadline.
            var effect = item?.Item.ChargedEffect;
            if (effect == null || effect.KeepTimeHour <= 0 || item.RealDeleteTime > 0)
            {
                return;
            }

            // For example, with KeepTimeHour 24 the deadline is the current Unix time plus 86400
            // seconds.
            item.RealDeleteTime = (int)DateTimeOffset.UtcNow.AddHours(effect.KeepTimeHour).ToUnixTimeSeconds();
        }

        /// <summary>Writes an item (its place and all its options) to the database; a new item gets its key here.</summary>
        internal static void Save(ItemInstance item)
        {
            // Items outside an inventory, or not owned by a Character, are not stored, and
            // GetOwnerNo relies on this check for its cast.
            if (item?.Inventory == null || !(item.Owner is Character))
            {
                return;
            }

            // Two queued saves of a new item run one at a time under this lock, so the second one
            // sees the key the first one set and updates instead of creating.
            lock (item)
            {
                try
                {
                    // A key of zero or less means no row exists yet, and p_Item_Create returns the
                    // new key as an output.
                    if (item.Key <= 0)
                    {
                        using (var stored = new StoredProcedure("p_Item_Create", Program.ServerInstance.ODBCConnection))
                        {
                            stored.AddParameter("nOwner", GetOwnerNo(item));
                            stored.AddParameter("nStorageType", (byte)item.Inventory.Type);
                            stored.AddParameter("nStorage", item.InventoryNo);
                            stored.AddParameter("nItemID", (int)item.Item.ID);
                            stored.AddOutput<long>("nItemKey", 0);
                            stored.Run();
                            item.Key = stored.GetOutput<long>("nItemKey");
                        }
                    }
                    else
                    {
                        using (var stored = new StoredProcedure("p_Item_Save", Program.ServerInstance.ODBCConnection))
                        {
                            stored.AddParameter("nItemKey", item.Key);
                            stored.AddParameter("nOwner", GetOwnerNo(item));
                            stored.AddParameter("nStorageType", (byte)item.Inventory.Type);
                            stored.AddParameter("nStorage", item.InventoryNo);
                            stored.AddParameter("nItemID", (int)item.Item.ID);
                            stored.Run();
                        }
                    }

                    // Options are written one call each after the key is known, so a new item's
                    // options go under its fresh key.
                    foreach (var option in item.GetOptions())
                    {
                        using (var stored = new StoredProcedure("p_Item_SetOption", Program.ServerInstance.ODBCConnection))
                        {
                            stored.AddParameter("nItemKey", item.Key);
                            stored.AddParameter("nOptionType", (short)option.Key);
                            stored.AddParameter("nOptionData", option.Value);
                            stored.Run();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, because callers queue Save on the thread
                    // pool and get no result.
                    Log.Error($"ItemService::Save -> item {item.Key} ({item.Item.ID}): {ex}");
                }
            }
        }

        /// <summary>Takes an item out of its inventory (if still there) and out of the database.</summary>
        internal static void Delete(ItemInstance item)
        {
            if (item == null)
            {
                return;
            }

            // The containment check skips an item that DecreaseLot already removed.
            if (item.Inventory != null && item.Inventory.Items.Contains(item))
            {
                item.Inventory.RemoveItem(item);
            }

            // A card leaves CardService.Cards even if it was never stored.
            if (item.IsCard)
            {
                CardService.Cards.Remove(item);
            }

            // An item that was never stored has no row to delete.
            if (item.Key <= 0)
            {
                return;
            }

            lock (item)
            {
                try
                {
                    using (var stored = new StoredProcedure("p_Item_Delete", Program.ServerInstance.ODBCConnection))
                    {
                        stored.AddParameter("nItemKey", item.Key);
                        stored.Run();
                    }

                    // With the key at zero the instance counts as unsaved again, so a later Save
                    // would create a new row.
                    item.Key = 0;
                }
                catch (Exception ex)
                {
                    Log.Error($"ItemService::Delete -> item {item.Key} ({item.Item.ID}): {ex}");
                }
            }
        }

        // account storage belongs to the user, guild storage to the guild, the rest to the character
        private static int GetOwnerNo(ItemInstance item)
        {
            // The cast is unchecked here and depends on Save having tested Owner first.
            var owner = (Character)item.Owner;
            var type = item.Inventory.Type;
            if (type == InventoryType.Account)
            {
                return owner.UserNo;
            }

            if (type == InventoryType.Guild || type == InventoryType.GuildStorage)
            {
                return owner.GuildNo;
            }

            return owner.CharNo;
        }
    }
}
