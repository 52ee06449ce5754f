/*
 * Handles a player's item requests on the zone server: moving, splitting, equipping, dropping,
 * picking up, using, sorting, socketing, enchanting, rerolling options, upgrading mounts, storage
 * money and reward delivery. Each method reads the character's inventories through GetInventory
 * and checks the request. It then changes Inventory lists and ItemInstance fields in memory,
 * persists through ItemService and answers the client with protocol messages. When guild storage
 * takes part, Move and Split also update guild members who have it open and broadcast to other
 * zones. Equip calls Unequip first to clear slots that conflict, and ChangeRandomOptions stores a
 * pending copy on the character that AcceptRandomOptions applies later.
 */
using System;
using System.Linq;

using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Movers;
using REDLib.Guild;
using REDLib.Local;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Menu;
using REDLib.Networking.Messages.Structures.Trade;
using REDLib.Threading;
using ZoneServer.Engines;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    /// <summary>
    /// Has no fields of its own. All state it reads or changes lives on the Character, its
    /// inventories, the ItemInstance objects and the services it calls.
    /// </summary>
    static class ItemLogic
    {
        /// <summary>
        /// Moves the item in FromCell of the FromState inventory to ToCell of the ToState
        /// inventory. There are three outcomes. It merges into a stack of the same item that still
        /// has room, either wholly or in part. It swaps with the occupant of the target cell. Or it
        /// places the item into an empty target cell. Item saves are queued on the thread pool, so
        /// the in-memory inventories and the client messages change before persistence finishes.
        /// </summary>
        internal static void Move(Character Character, byte FromCell, ItemState FromState, byte ToCell, ItemState ToState)
        {
            Inventory FromInventory = Character.GetInventory(FromState);
            Inventory ToInventory = Character.GetInventory(ToState);
            ItemInstance FromItem = FromInventory.GetItem(FromCell);
            ItemInstance ToItem = ToInventory.GetItem(ToCell);
            // An empty source cell ends the request silently, without any acknowledgement to the
            // client.
            if (FromItem == null)
            {
                return;
            }           
            // The highest allowed cell is the base maximum plus one page for each extra box. For
            // example, a base of 24 with 2 extra boxes of page size 24 gives 72. Cell 72 passes
            // because the test is strictly greater-than, and 73 is rejected with only a log
            // warning.
            if (ToCell > (ToInventory.GetBaseMaxCell() + (ToInventory.ExtraBoxCount * (ToInventory.GetPageSize()))))
            {
                Log.Warn(string.Format("'{0}' tried to place an item out of inventory bounds.", Character.Name));
                return;
            }
            // Personal storage can be touched only while the storage window is flagged open,
            // whether it is the source or the target. Otherwise the generic error ack is sent.
            if (ToInventory.Type == InventoryType.Storage || FromInventory.Type == InventoryType.Storage)
            {
                if (!Character.IsStorageOpen)
                {
                    new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.Error).Send(Character);
                    return;
                }
            }
            // Guild storage follows the same rule with its own flag, checked separately, so a move
            // between the two kinds of storage needs both flags set.
            if (ToInventory.Type == InventoryType.GuildStorage || FromInventory.Type == InventoryType.GuildStorage)
            {
                if (!Character.IsGuildStorageOpen)
                {
                    new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.Error).Send(Character);
                    return;
                }
            }
            // Only deposits are filtered. Items whose binding sets NoStorage, or PutOnBelonged
            // equal to 1, cannot enter either kind of storage, but taking such an item out is not
            // checked here.
            if (ToInventory.Type == InventoryType.Storage || ToInventory.Type == InventoryType.GuildStorage)
            {
                if(FromItem.Item.Binding.NoStorage || FromItem.Item.Binding.PutOnBelonged == 1)
                {
                    new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.CannotStoragePermitted).Send(Character);
                    return;
                }
            }
            if (ToItem != null)
            {
                // A merge needs the same item ID and a target stack below MaxLot. Two stacks of
                // the same item where the target is already full fall through to the swap below
                // instead.
                if (FromItem.Item.ID == ToItem.Item.ID && ToItem.Lot < ToItem.Item.MaxLot)
                {
                    // Room left in the target stack. For example, MaxLot 50 with 45 in the target
                    // gives 5.
                    byte QuantityLeftToAdd = (byte)(ToItem.Item.MaxLot - ToItem.Lot);
                    // The whole source stack fits. With 3 in the source and room for 5, the target
                    // becomes 48 and the source item is emptied, removed and deleted.
                    if (QuantityLeftToAdd >= FromItem.Lot)
                    {
                        // Kept before FromItem.Lot is set to zero, so the guild notices below
                        // report the amount actually moved rather than 0.
                        byte QuantityToAdd = FromItem.Lot;
                        ToItem.Lot += QuantityToAdd;
                        FromItem.Lot = 0;
                        // The item is removed from the in-memory inventory at once, so later
                        // lookups of FromCell find nothing even before the queued delete runs.
                        FromInventory.RemoveItem(FromItem);
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Delete(FromItem));
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                        // The first message refreshes the target cell with the grown stack. The
                        // second passes a null item to show the source cell as empty.
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(Character);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(Character);
                        // Guild fan-out is chosen by which side is guild storage. If both sides
                        // are, only open-storage members get the refreshes. If only one side is,
                        // every member also gets a withdraw or deposit notice.
                        if (Character.IsGuildStorageOpen)
                        {
                            if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                            {
                                if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                                {
                                    // ToMembers visits each guild member. Only members with their
                                    // guild storage window open get cell refreshes, so closed
                                    // windows are not updated.
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(guildMember.Character);
                                        }
                                    });
                                    // Members on other zones get the same two cell changes through
                                    // local guild-storage commands that carry the guild number.
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, null).Broadcast(ZoneService.OtherZones);
                                }
                                else if (FromState == ItemState.GuildStorage)
                                {
                                    // Withdrawal: open-storage members see the source cell
                                    // cleared. Every member, open or not, gets a withdraw notice
                                    // with the mover's name, item ID, source cell, quantity and
                                    // current guild money.
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(guildMember.Character);
                                        }
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, null).Broadcast(ZoneService.OtherZones);
                                }
                                else if (ToState == ItemState.GuildStorage)
                                {
                                    // Deposit mirrors the withdrawal: open-storage members see the
                                    // grown target stack, and all members get the deposit notice.
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                        }
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                }
                            }
                        }
                        // Every successful Move path ends with this same acknowledgement value.
                        new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.MergedSuccesfully).Send(Character);
                        return;
                    }
                    else
                    {
                        // Partial merge: only the room left moves. For example, 10 in the source
                        // with room for 5 leaves 5 in the source and a full target. Both items are
                        // saved and neither is deleted.
                        FromItem.Lot -= QuantityLeftToAdd;
                        ToItem.Lot += QuantityLeftToAdd;
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(Character);
                        // Unlike the full merge, the source cell is refreshed with the remaining
                        // stack, not with null.
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(Character);                       
                        if (Character.IsGuildStorageOpen)
                        {
                            if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                            {
                                if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(guildMember.Character);
                                        }
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, FromItem).Broadcast(ZoneService.OtherZones);
                                }
                                else if (FromState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(guildMember.Character);
                                        }
                                        // The notices report QuantityLeftToAdd, the amount that
                                        // actually changed hands, not the source stack's original
                                        // size.
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityLeftToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityLeftToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, FromItem).Broadcast(ZoneService.OtherZones);
                                }
                                else if (ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                        }
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityLeftToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityLeftToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                }
                            }
                        }
                        new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.MergedSuccesfully).Send(Character);
                        return;
                    }
                }
                //Swap
                FromInventory.RemoveItem(FromItem);
                // Swap: both items leave their lists and each joins the other inventory. Inventory
                // and InventoryNo are then reassigned so each item records the other's former
                // cell.
                ToInventory.RemoveItem(ToItem);
                FromInventory.AddItem(ToItem);
                ToInventory.AddItem(FromItem);
                FromItem.Inventory = ToInventory;
                FromItem.InventoryNo = ToCell;
                ToItem.Inventory = FromInventory;
                ToItem.InventoryNo = FromCell;
                // Both items are saved, because both changed inventory and cell.
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                // Each message names both cells, so the client can exchange the two displayed
                // items.
                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, FromCell, FromState, ToItem).Send(Character);
                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, ToCell, ToState, FromItem).Send(Character);
                if(Character.IsGuildStorageOpen)
                {
                    if(FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                    {
                        if(FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if (guildMember.Character.IsGuildStorageOpen)
                                {
                                    // Guild members get plain per-cell refreshes instead: the
                                    // target cell now holds FromItem and the source cell holds
                                    // ToItem.
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, ToItem).Send(guildMember.Character);
                                }
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, ToItem).Broadcast(ZoneService.OtherZones);
                        }
                        else if(FromState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if(guildMember.Character.IsGuildStorageOpen)
                                {
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, ToItem).Send(guildMember.Character);
                                }
                                // The whole FromItem stack left guild storage, so its full Lot is
                                // the reported quantity.
                                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, ToItem).Broadcast(ZoneService.OtherZones);
                        }
                        else if(ToState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if(guildMember.Character.IsGuildStorageOpen)
                                {
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                                }
                                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                        }
                    }
                }
                new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.MergedSuccesfully).Send(Character);
                return;
            }
            // The target cell is empty, so the item is simply relocated and only it needs saving.
            FromInventory.RemoveItem(FromItem);
            // Goes straight onto the Items list, with the cell set on the item just after.
            ToInventory.Items.Add(FromItem);
            FromItem.Inventory = ToInventory;
            FromItem.InventoryNo = ToCell;
            ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
            // The first message moves the item from source to target. The second explicitly clears
            // the source cell.
            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, ToCell, ToState, FromItem).Send(Character);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(Character);
            if(Character.IsGuildStorageOpen)
            {
                if(FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                {
                    if(FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if (guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(guildMember.Character);
                            }
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, null).Broadcast(ZoneService.OtherZones);
                    }
                    else if(FromState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if(guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, null).Send(guildMember.Character);
                            }
                            new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, null).Broadcast(ZoneService.OtherZones);
                    }
                    else if(ToState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if (guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                            }
                            new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                    }
                }
            }
            // The plain placement ends with the same acknowledgement as the merge and swap paths.
            new PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode.MergedSuccesfully).Send(Character);
        }

        /// <summary>
        /// Moves Lot units of the source stack to ToCell. A same-item target with room absorbs
        /// them. A different or full target triggers a whole-item swap that ignores Lot. An empty
        /// target receives a new instance copied from the source.
        /// </summary>
        internal static void Split(Character Character, byte FromCell, ItemState FromState, byte ToCell, ItemState ToState, byte Lot)
        {
            Inventory FromInventory = Character.GetInventory(FromState);
            Inventory ToInventory = Character.GetInventory(ToState);
            ItemInstance FromItem = FromInventory.GetItem(FromCell);
            ItemInstance ToItem = ToInventory.GetItem(ToCell);
            // Lot must be between 1 and the source stack size. Splitting the whole stack is
            // allowed and leaves the source cell empty.
            if (FromItem == null || FromItem.Lot < Lot || Lot <= 0)
            {
                return;
            }
            if (ToCell > ToInventory.GetBaseMaxCell() + (ToInventory.ExtraBoxCount * (ToInventory.GetPageSize())))
            {
                Log.Warn(string.Format("'{0}' tried to place an item out of inventory bounds.", Character.Name));
                return;
            }
            // These are the same storage-open and storage-binding checks as in Move, combined into
            // one condition; && binds tighter than ||, so each line is its own test. Unlike Move,
            // a failure here returns with no reply.
            if ((ToInventory.Type == InventoryType.Storage || FromInventory.Type == InventoryType.Storage) && !Character.IsStorageOpen ||
                (ToInventory.Type == InventoryType.GuildStorage || FromInventory.Type == InventoryType.GuildStorage) && !Character.IsGuildStorageOpen ||
                (ToInventory.Type == InventoryType.Storage || ToInventory.Type == InventoryType.GuildStorage) && (FromItem.Item.Binding.NoStorage || FromItem.Item.Binding.PutOnBelonged == 1))
            {
                return;
            }
            if (ToItem != null)
            {
                if (FromItem.Item.ID == ToItem.Item.ID && ToItem.Lot < ToItem.Item.MaxLot)
                {
                    // Room in the target stack. For example, MaxLot 50 with 40 in the target gives
                    // 10.
                    byte QuantityToAdd = (byte)(ToItem.Item.MaxLot - ToItem.Lot);
                    // The requested Lot fits. Splitting 4 into that stack makes the target 44 and
                    // takes 4 from the source.
                    if (QuantityToAdd >= Lot)
                    {
                        ToItem.Lot += Lot;
                        FromItem.Lot -= Lot;
                        // Rest holds the source item while units remain, or null once it is empty.
                        // The same value decides removal, save or delete, and what the source cell
                        // shows.
                        ItemInstance Rest = FromItem.Lot > 0 ? FromItem : null;
                        if (Rest == null) FromInventory.RemoveItem(FromItem);
                        // The save-or-delete choice is made inside the queued work from the
                        // captured Rest, so it matches what the client was told.
                        ThreadPool.Instance.QueueWorkItem(() => { if (Rest != null) ItemService.Save(FromItem); else ItemService.Delete(FromItem); });
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(Character);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Rest).Send(Character);                        
                        if (Character.IsGuildStorageOpen)
                        {
                            if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                            {
                                if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Rest).Send(guildMember.Character);
                                        }
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, Rest).Broadcast(ZoneService.OtherZones);
                                }
                                else if (FromState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Rest).Send(guildMember.Character);
                                        }
                                        // Withdraw and deposit notices report the requested Lot,
                                        // which here is exactly what moved.
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, Rest).Broadcast(ZoneService.OtherZones);
                                }
                                else if (ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                        }
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                }
                            }
                        }
                        // Each Split path that changes items ends with this same acknowledgement
                        // value.
                        new PROTO_NC_ITEM_SPLIT_ACK(ItemSplitErrorCode.SlotIsntEmpty).Send(Character);
                        return;
                    }
                    else
                    {
                        // The Lot exceeds the room, so only the room moves. For example, room 10
                        // and Lot 15 moves 10 and fills the target. The source loses 10, not 15.
                        FromItem.Lot -= QuantityToAdd;
                        ToItem.Lot += QuantityToAdd;
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
                        ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(Character);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(Character);
                        if (Character.IsGuildStorageOpen)
                        {
                            if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                            {
                                if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(guildMember.Character);
                                        }
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, FromItem).Broadcast(ZoneService.OtherZones);
                                }
                                else if (FromState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, FromItem).Send(guildMember.Character);
                                        }
                                        // The reported quantity is the room that moved, not the
                                        // requested Lot.
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, FromItem).Broadcast(ZoneService.OtherZones);
                                }
                                else if (ToState == ItemState.GuildStorage)
                                {
                                    Character.Guild.ToMembers((guildMember) =>
                                    {
                                        if (guildMember.Character.IsGuildStorageOpen)
                                        {
                                            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, ToItem).Send(guildMember.Character);
                                        }
                                        new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Send(guildMember.Character);
                                    });
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, QuantityToAdd, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                                    new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, ToItem).Broadcast(ZoneService.OtherZones);
                                }
                            }
                        }
                        new PROTO_NC_ITEM_SPLIT_ACK(ItemSplitErrorCode.SlotIsntEmpty).Send(Character);
                        return;
                    }
                }
                //Swap
                FromInventory.RemoveItem(FromItem);
                // Swap: a different item, or a full stack of the same one, sits at the target. The
                // whole items exchange places regardless of Lot.
                ToInventory.RemoveItem(ToItem);
                FromInventory.Items.Add(ToItem);
                ToInventory.Items.Add(FromItem);
                FromItem.Inventory = ToInventory;
                FromItem.InventoryNo = ToCell;
                ToItem.Inventory = FromInventory;
                ToItem.InventoryNo = FromCell;
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, FromCell, FromState, ToItem).Send(Character);
                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, ToCell, ToState, FromItem).Send(Character);
                if (Character.IsGuildStorageOpen)
                {
                    if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                    {
                        if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if (guildMember.Character.IsGuildStorageOpen)
                                {
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, ToItem).Send(guildMember.Character);
                                }
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, ToItem).Broadcast(ZoneService.OtherZones);
                        }
                        else if (FromState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if (guildMember.Character.IsGuildStorageOpen)
                                {
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, ToItem).Send(guildMember.Character);
                                }
                                // The swapped-out stack is reported at its full Lot, since the
                                // entire item changed sides.
                                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, ToItem).Broadcast(ZoneService.OtherZones);
                        }
                        else if (ToState == ItemState.GuildStorage)
                        {
                            Character.Guild.ToMembers((guildMember) =>
                            {
                                if (guildMember.Character.IsGuildStorageOpen)
                                {
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, FromItem).Send(guildMember.Character);
                                }
                                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Send(guildMember.Character);
                            });
                            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, FromItem.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                            new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, FromItem).Broadcast(ZoneService.OtherZones);
                        }
                    }
                }
                new PROTO_NC_ITEM_SPLIT_ACK(ItemSplitErrorCode.SlotIsntEmpty).Send(Character);
                return;
            }
            // Empty target. For example, a stack of 20 split by 5 leaves 15 at the source and puts
            // a new 5-unit item at the target.
            FromItem.Lot -= Lot;
            ItemInstance Left = FromItem.Lot > 0 ? FromItem : null;
            // A full-stack split empties the source, so it is taken off the inventory here and
            // deleted by the queued work below.
            if (Left == null) FromInventory.RemoveItem(FromItem);
            // The new item starts as a Duplicate of the source. Its Key is cleared to 0 so it does
            // not share the source's key, and it gets its own cell, inventory and owner.
            ItemInstance Item = FromItem.Duplicate();
            Item.Key = 0;
            Item.Lot = Lot;
            Item.Inventory = ToInventory;
            Item.InventoryNo = ToCell;
            Item.Owner = Character;
            ToInventory.Items.Add(Item);
            // The source is saved if units remain and deleted otherwise. The new item is saved
            // separately.
            ThreadPool.Instance.QueueWorkItem(() => { if (Left != null) ItemService.Save(FromItem); else ItemService.Delete(FromItem); });
            ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(Item));
            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, Item).Send(Character);
            // The source cell shows either the reduced stack or null when the split took
            // everything.
            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Left).Send(Character);
            if (Character.IsGuildStorageOpen)
            {
                if (FromState == ItemState.GuildStorage || ToState == ItemState.GuildStorage)
                {
                    if (FromState == ItemState.GuildStorage && ToState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if (guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, Item).Send(guildMember.Character);
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Left).Send(guildMember.Character);
                            }
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, Item).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, Left).Broadcast(ZoneService.OtherZones);
                    }
                    else if (FromState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if (guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, FromState, FromCell, FromState, Left).Send(guildMember.Character);
                            }
                            new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Send(guildMember.Character);
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(Character.GuildNo, 1, Character.Name, FromItem.Item.ID, FromCell, Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, FromCell, FromState, FromCell, FromState, Left).Broadcast(ZoneService.OtherZones);
                    }
                    else if (ToState == ItemState.GuildStorage)
                    {
                        Character.Guild.ToMembers((guildMember) =>
                        {
                            if (guildMember.Character.IsGuildStorageOpen)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ToState, ToCell, ToState, Item).Send(guildMember.Character);
                            }
                            // The deposit notice reads the new item's ID and Lot, which equal the
                            // source item ID and the split amount.
                            new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(1, Character.Name, Item.Item.ID, FromCell, Item.Lot, Character.Guild.Money).Send(guildMember.Character);
                        });
                        new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(Character.GuildNo, 1, Character.Name, Item.Item.ID, FromCell, Item.Lot, Character.Guild.Money).Broadcast(ZoneService.OtherZones);
                        new PROTO_NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD(Character.GuildNo, ToCell, ToState, ToCell, ToState, Item).Broadcast(ZoneService.OtherZones);
                    }
                }
            }
            new PROTO_NC_ITEM_SPLIT_ACK(ItemSplitErrorCode.SlotIsntEmpty).Send(Character);
            // Writes a split entry to the game log server with the character's map, position and
            // direction, the source item ID and key, the moved lot and the new item's key.
            new PROTO_NC_LOG_GAME_DATA_TYPE_0(GameLogType.ItemTradeSplit, Character.CharNo, Character.MapIndx, Character.Position.X, Character.Position.Y, Character.Position.D.ToDirectionByte(), 0, FromItem.Item.ID, FromItem.Key, Item.Lot, Lot, 0, Item.Key).SendLocal(Program.ServerInstance.GameLogServer);
        }
        /// <summary>
        /// Equips the item in FromCell of the item bag. A ToCell of 0, the default, means the equip
        /// slot is picked from the item itself.
        /// </summary>
        internal static void Equip(Character Character, byte FromCell, byte ToCell = 0)
        {
            Inventory ItemBag = Character.GetInventory(InventoryType.ItemBag);
            Inventory EquipBag = Character.GetInventory(InventoryType.Equip);
            ItemInstance FromItem = ItemBag.GetItem(FromCell);
            // Rejects a missing item, a level below DemandLevel, an item the character cannot use,
            // or a character in a house, all with the same error.
            if (FromItem == null || FromItem.Item.DemandLevel > Character.Level || !Character.CanUseItem(FromItem.Item) || Character.IsInHouse)
            {
                new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                return;
            }
            if (ToCell == 0)
            {
                // A second belt goes to the Purse slot when the Belt slot is already filled.
                if (FromItem.Item.Slot == ItemSlot.Belt && EquipBag.Items.Exists(e => e.InventoryNo == (byte)ItemSlot.Belt))
                {
                    ToCell = (byte)ItemSlot.Purse;
                }
                else if (FromItem.Item.ISEType == ISEType.Accessory
                    && EquipBag.Items.Exists(e => e.InventoryNo == (byte)ItemSlot.AccessoryLeft)
                    && !EquipBag.Items.Exists(e => e.InventoryNo == (byte)ItemSlot.AccessoryRight))
                {
                    // An accessory goes to the right slot only when the left is filled and the
                    // right is empty. Otherwise it takes its item's own slot, replacing whatever
                    // is there.
                    ToCell = (byte)ItemSlot.AccessoryRight;
                }
                else
                {
                    ToCell = (byte)FromItem.Item.Slot;
                }
            }
            // Read before the item moves, so the change messages describe where it came from.
            ItemState FromState = FromItem.GetState();
            // These equip slots are read once before any unequip. Later checks rely on these
            // snapshots, not on fresh lookups.
            ItemInstance Companion = EquipBag.GetItem((byte)ItemSlot.Head);
            ItemInstance Overall = EquipBag.GetItem((byte)ItemSlot.Top);
            ItemInstance Gloves = EquipBag.GetItem((byte)ItemSlot.Wrist);
            ItemInstance HelmetHiding = EquipBag.GetItem((byte)ItemSlot.Portrait);
            ItemInstance FaceHiding = EquipBag.GetItem((byte)ItemSlot.Face);
            // Equipping a Mount item first clears the Head, Lap and Instrument slots into free
            // item-bag cells. If no free cell is found for one of them, the request ends with an
            // error, and any unequips already done stay done.
            if (FromItem.Item.ISEType == ISEType.Mount)
            {
                ItemInstance Mount1 = EquipBag.GetItem((byte)ItemSlot.Lap);
                ItemInstance Mount2 = EquipBag.GetItem((byte)ItemSlot.Instrument);
                if (Companion != null)
                {
                    // A free cell is searched again before each Unequip, because the previous one
                    // may have used the last cell found.
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, (byte)ItemSlot.Head, ToCell_);
                }
                if (Mount1 != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, (byte)ItemSlot.Lap, ToCell_);
                }
                if (Mount2 != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, (byte)ItemSlot.Instrument, ToCell_);
                }
            }
            // Equipping a Lap or Instrument item removes a Mount that sits in the Head slot.
            if (FromItem.Item.Slot == ItemSlot.Lap || FromItem.Item.Slot == ItemSlot.Instrument)
            {
                if (Companion != null && Companion.Item.ISEType == ISEType.Mount)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, Companion.InventoryNo, ToCell_);
                }
            }
            // For the Gunner base class, Wrist and Top exclude each other, and Portrait and Face
            // exclude each other. Equipping one sends the other back to the item bag.
            if (Character.BaseClass == CharacterClass.Gunner)
            {
                if (FromItem.Item.Slot == ItemSlot.Wrist && Overall != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, Overall.InventoryNo, ToCell_);
                }
            
                if (FromItem.Item.Slot == ItemSlot.Top && Gloves != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, Gloves.InventoryNo, ToCell_);
                }
            
                if (FromItem.Item.Slot == ItemSlot.Portrait && FaceHiding != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, FaceHiding.InventoryNo, ToCell_);
                }

                if (FromItem.Item.Slot == ItemSlot.Face && HelmetHiding != null)
                {
                    if (!ItemBag.GetFreeSlot(out byte ToCell_))
                    {
                        new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Error).Send(Character);
                        return;
                    }
                    Unequip(Character, HelmetHiding.InventoryNo, ToCell_);
                }
            }
            // Looked up after the unequips above, so a slot they cleared reads as empty here.
            ItemInstance ToItem = EquipBag.GetItem(ToCell);
            if (ToItem != null) //There's item at that destination
            {
                // The displaced item goes to FromCell in the item bag, the cell the new item is
                // vacating, so no free cell is needed for it.
                ToItem.InventoryNo = FromCell;
                ToItem.Inventory = ItemBag;
                EquipBag.RemoveItem(ToItem);
                ItemBag.Items.Add(ToItem); //Swap
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(ToItem));
            }
            FromItem.InventoryNo = ToCell;
            FromItem.Inventory = EquipBag;
            ItemBag.RemoveItem(FromItem);
            EquipBag.Items.Add(FromItem);
            // ItemService.Charge runs on the equipped item before the queued save.
            ItemService.Charge(FromItem);
            ThreadPool.Instance.QueueWorkItem(()=>ItemService.Save(FromItem));
            // EQUIPCHANGE reports the new item in its slot. CELLCHANGE puts the displaced item, or
            // null when the slot was empty, into FromCell.
            new PROTO_NC_ITEM_EQUIPCHANGE_CMD(FromCell, FromState, ToCell, FromItem).Send(Character);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(ToCell, ItemState.Equip, FromCell, FromState, ToItem).Send(Character);
            new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Ok).Send(Character);
            // The item's equip message is broadcast through the character after the requester's
            // own acks.
            FromItem.GetEquipMessage(Character).Broadcast(Character, Character.Client);
            // Stats are recalculated only after the item is in the equip bag, then the parameter
            // update for this item is sent.
            StatService.Calculate(Character);
            StatService.SendParameterUpdate(Character, FromItem);
        }

        /// <summary>
        /// Returns the item in equip slot FromCell to ToCell of the item bag. The target cell must
        /// be empty, because no swap is done here.
        /// </summary>
        internal static void Unequip(Character Character, byte FromCell, byte ToCell)
        {
            Inventory EquipBag = Character.GetInventory(InventoryType.Equip);
            Inventory ItemBag = Character.GetInventory(InventoryType.ItemBag);
            ItemInstance FromItem = EquipBag.GetItem(FromCell);
            ItemInstance ToItem = ItemBag.GetItem(ToCell);
            if (FromItem == null || ToItem != null || Character.IsInHouse)
            {
                new PROTO_NC_ITEM_UNEQUIP_ACK(ItemUnequipErrorCode.Error).Send(Character);
                return;
            }
            // This is the same bounds rule as Move: the base max cell plus ExtraBoxCount pages,
            // rejected only when strictly greater.
            if (ToCell > ItemBag.GetBaseMaxCell() + (ItemBag.ExtraBoxCount * (ItemBag.GetPageSize())))
            {
                Log.Warn(string.Format("'{0}' tried to place an item out of inventory bounds.", Character.Name));
                return;
            }
            // When the item records the AccessoryRight slot, FromCell is taken from it, so every
            // message below names that slot.
            if (FromItem.InventoryNo == (byte)ItemSlot.AccessoryRight)
            {
                FromCell = (byte)ItemSlot.AccessoryRight;
            }
            FromItem.InventoryNo = ToCell;
            FromItem.Inventory = ItemBag;
            EquipBag.RemoveItem(FromItem);
            ItemBag.Items.Add(FromItem);
            ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(FromItem));
            // The brief-info unequip for this slot goes out first, then the item-level messages to
            // the requester.
            new PROTO_NC_BRIEFINFO_UNEQUIP_CMD(Character, FromCell).Broadcast(Character, Character.Client);
            // GetState is read after Inventory has switched to the item bag, so it gives the
            // item's new state.
            new PROTO_NC_ITEM_EQUIPCHANGE_CMD(ToCell, FromItem.GetState(), FromCell, null).Send(Character);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(FromCell, ItemState.Equip, ToCell, FromItem.GetState(), FromItem).Send(Character);
            new PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode.Ok).Send(Character);
            // Stats are recalculated after the item leaves the equip bag, and Equip relies on this
            // when it clears conflicting slots.
            StatService.Calculate(Character);
            StatService.SendParameterUpdate(Character, FromItem);
        }
       
        /// <summary>
        /// Starts a drop of the item in Slot of the State inventory. Only the whole stack can be
        /// dropped: Lot must equal the item's Lot exactly. The item stays in the inventory here,
        /// and the request carries it with the map and coordinates.
        /// </summary>
        internal static void Drop(Character Character, byte Slot, byte State, int Lot, int X, int Y)
        {
            ItemInstance DroppedItem = Character.GetInventory((ItemState)State).GetItem(Slot);
            if (DroppedItem == null || DroppedItem.Lot != Lot)
            {
                new PROTO_NC_ITEM_DROP_ACK(ItemDropErrorCode.Error).Send(Character);
                Log.Warn(string.Format("'{0}' failed to drop an item", Character.Name));
                return;
            }

            // An item whose binding sets NoDrop gets a break-warning request named DeleteItem00
            // instead of a drop request. Both requests use 300 and OK/Cancel buttons.
            if(DroppedItem.Item.Binding.NoDrop)
            {
                RequestService.AddRequest(new Request(Program.Script["ItemBreakWarn0"], new object[] { DroppedItem, Character.Position.Map, X, Y },
                    null, Character, "DeleteItem00", (ushort)300, new string[] { Program.Script["ButtonOK"], Program.Script["ButtonCancel"] }));   
                return;
            }

            RequestService.AddRequest(new Request(Program.Script["ItemDropWarn"], new object[] { DroppedItem, Character.Position.Map, X, Y },
                    null, Character, "DropItem", (ushort)300, new string[] { Program.Script["ButtonOK"], Program.Script["ButtonCancel"] }));
        }

        /// <summary>
        /// Picks up the map object with Handle on the character's map. A missing object, or one
        /// that is not a DropItem, is ignored with no reply.
        /// </summary>
        internal static void Pick(Character Character, ushort Handle)
        {
            DropItem Item = MapService.FindObject(Character.Position.Map, Handle) as DropItem;
            if (Item == null)
            {
                return;
            }
            // Captured up front and used in every ack, whatever AddItem later does to the stack.
            int Lot = Item.ItemInstance.Lot;
            // This is the first bag stack of the same item that still has room. It matters only
            // when the bag has no free cell.
            ItemInstance ItemToStack = Character.GetInventory(InventoryType.ItemBag).Items.Find(e => e.Item.ID == Item.ItemInstance.Item.ID && e.Lot < e.Item.MaxLot);
            // Drops farther than 75 units from the character are refused with code 836.
            if(Vector2.Distance((Vector2)Item.Position, (Vector2)Character.Position) > 75)
            {
                new PROTO_NC_ITEM_PICK_ACK(Item, Lot, (ushort)836).Send(Character);
                return;
            }
            // A full bag refuses the pickup with code 838 only when no same-item stack has room. A
            // stack with less room than the drop's lot still passes here, and AddItem handles the
            // rest.
            if (!Character.GetInventory(InventoryType.ItemBag).GetFreeSlot(out byte Cell) && ItemToStack == null)
            {
                new PROTO_NC_ITEM_PICK_ACK(Item, Lot, (ushort)838).Send(Character);
                return;
            }
            // AddItem returns every instance it touched. When it fails, the method returns without
            // a reply and the drop stays on the map.
            if(!Character.GetInventory(InventoryType.ItemBag).AddItem(Item.ItemInstance, Item.ItemInstance.Lot, out FastList<ItemInstance> ItemAdded))
            {
                return;
            }
            Item.ItemInstance.Owner = Character;
            new PROTO_NC_ITEM_PICK_ACK(Item, Lot, (ushort)833).Send(Character);
            // The drop is taken out of DropEngine's list and off the map only after the bag
            // accepted it.
            DropEngine.Drops.Remove(Item);
            DropService.RemoveFromMap(Item);
            // Each touched instance gets a cell refresh and a queued save. The list is walked from
            // its upper bound down to 0.
            for (int i = ItemAdded.GetUpperBound(); i >= 0; i--)
            {
                // Declared inside the loop, so each queued save captures its own instance.
                ItemInstance tItem = ItemAdded[i];
                new PROTO_NC_ITEM_CELLCHANGE_CMD(tItem.InventoryNo, tItem.GetState(), tItem.InventoryNo, tItem.GetState(), tItem).Send(Character);
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(tItem));
            }
            new PROTO_NC_LOG_GAME_DATA_TYPE_5(GameLogType.ItemDrop, Character.CharNo, (int)Item.ItemInstance.Item.ID, 0).SendLocal(Program.ServerInstance.GameLogServer);
        }

        /// <summary>
        /// Checks the item in InventorySlot of the given inventory, then hands it to
        /// ItemService.Use. The checks run in order: missing item (logged, no reply), in a house,
        /// level below DemandLevel, a field that forbids items, and riding on a field that forbids
        /// it. Each rejection sends its own code.
        /// </summary>
        internal static void Use(Character character, byte InventorySlot, byte inventoryType)
        {
            ItemInstance Item = character.GetInventory((InventoryType)inventoryType).GetItem(InventorySlot);
            if (Item == null)
            {
                Log.Warn(string.Format("'{0}' tried to use a null item", character.Name));
                return;
            }

            if(character.IsInHouse)
            {
                new PROTO_NC_ITEM_USE_ACK((ushort)1811, Item, inventoryType).Send(character);
                return;
            }

            if (Item.Item.DemandLevel > character.Level)
            {
                new PROTO_NC_ITEM_USE_ACK((ushort)1800, Item, inventoryType).Send(character);
                return;
            }

            if(!character.Position.Map.Map.Field.CanUseItem)
            {
                new PROTO_NC_ITEM_USE_ACK((ushort)1808, Item, inventoryType).Send(character);
                return;
            }

            // Only items whose SkillIndx is exactly "UseRide" are tested against the field's
            // CanRide flag.
            if(Item.Item.SkillIndx == "UseRide" && !character.Position.Map.Map.Field.CanRide)
            {
                new PROTO_NC_ITEM_USE_ACK((ushort)4296, Item, inventoryType).Send(character);
                return;
            }

            ItemService.Use(character, Item, inventoryType);
        }

        /// <summary>
        /// Sorts the item bag by Program.ItemSort. A false result is logged unless errorNotify is
        /// "none". The cells listed in notifyCellChange are then saved directly on this thread, not
        /// queued.
        /// </summary>
        internal static void AutoArrange(Character character)
        {
            if (character.GetInventory(InventoryType.ItemBag).AutoArrange(Program.ItemSort, out string errorNotify, out FastList<ItemInstance> notifyCellChange, true) == false && errorNotify != "none")
            {
                Log.Warn(string.Format("Auto arrange for {0} failed -> {1}", character.Name, errorNotify));
            }

            // Walks the list from its upper bound down to 0 and saves each item whose cell
            // changed, even after a failed arrange.
            for (int i = notifyCellChange.UpperBound; i >= 0; i--)
            {
                ItemService.Save(notifyCellChange[i]);
            }
        }

        /// <summary>
        /// Sorts the reward bag the same way as AutoArrange, but passes false for the final flag.
        /// It saves moved items, then sends the bag's full item list to the client.
        /// </summary>
        internal static void SendRewards(Character character, ushort page)
        {
            if (character.GetInventory(InventoryType.RewardBag).AutoArrange(Program.ItemSort, out string errorNotify, out FastList<ItemInstance> notifyCellChange, false) == false && errorNotify != "none")
            {
                Log.Warn(string.Format("Reward storage open failed for {0} -> {1}", character.Name, errorNotify));
            }

            for (int i = notifyCellChange.UpperBound; i >= 0; i--)
            {
                ItemService.Save(notifyCellChange[i]);
            }

            new PROTO_NC_ITEM_REWARDINVENOPEN_ACK(character.GetInventory(InventoryType.RewardBag).Items).Send(character);
        }

        /// <summary>
        /// Rolls a new chat color from the dice item in inventorySlot of the item bag. EffectValue
        /// 1 changes the font color, 2 the balloon color and 3 both, and any other value is
        /// rejected.
        /// </summary>
        internal static void ChatColorRoll(Character character, byte inventorySlot)
        {
            ItemInstance Item;
            if(!character.GetInventory(InventoryType.ItemBag).TryGetItem(inventorySlot, out Item))
            {
                new PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK((ushort)13825, 0).Send(character);
                return;
            }

            // Only items whose charged effect is ChatColorDice qualify. Everything else gets the
            // same failure code as a missing item.
            if(Item.Item.ChargedEffect.EffectType != ChargedEffectType.ChatColorDice)
            {
                new PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK((ushort)13825, 0).Send(character);
                return;
            }

            ushort effectValue = Item.Item.ChargedEffect.EffectValue;

            FastList<ChargedBuff> chatColorEffects = character.ChargedBuffs.Filter(x => x.Effect.EffectType == ChargedEffectType.ChatColorDice);
            // A both-colors die (3) removes every active chat-color buff. Otherwise the buffs
            // removed are those with the same value, plus any value-3 buff when this die is 1 or
            // 2. For example, a font die (1) with buffs 1, 2 and 3 active removes 1 and 3 and
            // keeps 2.
            if(effectValue == 3)
            {
                for (int i = chatColorEffects.GetUpperBound(); i >= 0; i--)
                {
                    AbStateEngine.Remove(chatColorEffects[i]);
                }
            }
            else
            {
                // Iterates from the upper bound down to 0, so removals inside the loop do not skip
                // entries.
                for (int i = chatColorEffects.GetUpperBound(); i >= 0; i--)
                {
                    if (effectValue == chatColorEffects[i].Effect.EffectValue ||
                       (effectValue <= 2 && chatColorEffects[i].Effect.EffectValue == 3))
                    {
                        AbStateEngine.Remove(chatColorEffects[i]);
                    }
                }
            }

            // The index is drawn with a lower bound of 1 and Program.ChatColor's count as the
            // upper bound. The same index is used for both colors when value 3 applies.
            byte colorIndex = (byte)Mathd.Rnd.Next(1, Program.ChatColor.Count);

            // The default case replies with failure after the buff removals above have already
            // happened.
            switch(Item.Item.ChargedEffect.EffectValue)
            {
                case 1:
                    character.ChatFontColor = colorIndex;
                    CharacterService.SetChatColor(character, colorIndex, character.ChatBalloonColor);
                    break;
                case 2:
                    character.ChatBalloonColor = colorIndex;
                    CharacterService.SetChatColor(character, character.ChatFontColor, colorIndex);
                    break;
                case 3:
                    character.ChatFontColor = colorIndex;
                    character.ChatBalloonColor = colorIndex;
                    CharacterService.SetChatColor(character, character.ChatFontColor, character.ChatBalloonColor);
                    break;
                default:
                    new PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK((ushort)13825, 0).Send(character);
                    return;
            }
            // The lot is decreased here only when the item has no UseSkill. ItemService.Use is
            // called in both cases.
            if (Item.Item.UseSkill == null)
            {
                ItemService.DecreaseLot(character, Item);
            }
            ItemService.Use(character, Item, (byte)InventoryType.ItemBag);
            // The success code carries the chosen color index back to the client.
            new PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK((ushort)13824, colorIndex).Send(character);
        }

        /// <summary>
        /// Sockets the gem at gemSlot into the equipment at equipSlot, each taken from the
        /// inventory named by its state. Each failed check sends its own code: 8322 missing item,
        /// 8323 equipment not a Weapon, 8324 gem not a SocketGem, 8327 grade mismatch, 8325 no
        /// socket index, 8328 duplicate gem, 8329 SocketService refusal. Success sends 8320.
        /// </summary>
        internal static void AddGem(Character character, byte equipSlot, byte equipState, byte gemSlot, byte gemState)
        {
            ItemInstance equip = character.GetInventory((ItemState)equipState).GetItem(equipSlot);
            ItemInstance gem = character.GetInventory((ItemState)gemState).GetItem(gemSlot);
            if(equip != null && gem != null)
            {
                if(equip.Item.Class == ItemClass.Weapon)
                {
                    if(gem.Item.Class == ItemClass.SocketGem)
                    {
                        if(gem.Item.Grade != equip.Item.Grade)
                        {
                            new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8327, equip, gem.Item.ID, 0).Send(character);
                            return;
                        }
                        // TryGetSocketIndex supplies the index the new socket takes. When it
                        // fails, the request ends before any socket is checked.
                        if(!equip.TryGetSocketIndex(out byte socketIndex))
                        {
                            new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8325, null, 0, 0).Send(character);
                            return;
                        }
                        // One gem ID may sit in only one socket of the same equipment.
                        if(equip.Sockets.Exists(s => s.ID == gem.Item.ID))
                        {
                            new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8328, null, 0, socketIndex).Send(character);
                            return;
                        }
                        // SocketService.Add runs before the in-memory changes below, so its
                        // refusal leaves the gem and the sockets untouched.
                        if (!SocketService.Add(character, equip, gem, socketIndex))
                        {
                            new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8329, null, 0, socketIndex).Send(character);
                            return;
                        }
                        // The gem leaves its inventory, and a Socket recording its ID, the socket
                        // index, its EnchantMaxLot and the item is appended to the equipment.
                        gem.Inventory.RemoveItem(gem);
                        equip.Sockets.Add(new Socket(gem.Item.ID, socketIndex, gem.Item.EnchantMaxLot, gem.Item));
                        // Equipped gear gets an EQUIPCHANGE and bag gear a CELLCHANGE. The gem's
                        // cell is cleared in either case.
                        if (equip.GetState() == ItemState.Equip)
                        {
                            new PROTO_NC_ITEM_EQUIPCHANGE_CMD(equipSlot, (ItemState)equipState, equipSlot, equip).Send(character);
                        }
                        else
                        {
                            new PROTO_NC_ITEM_CELLCHANGE_CMD(equipSlot, (ItemState)equipState, equipSlot, (ItemState)equipState, equip).Send(character);
                        }
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(gemSlot, (ItemState)gemState, gemSlot, (ItemState)gemState, null).Send(character);
                        new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8320, equip, gem.Item.ID, socketIndex).Send(character);
                        return;
                    }
                    new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8324, equip, gem.Item.ID, 0).Send(character);
                    return;
                }
                new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8323, equip, gem.Item.ID, 0).Send(character);
                return;
            }
            new PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK((ushort)8322, null, 0, 0).Send(character);
        }

        /// <summary>
        /// Upgrades the equipment in equipSlot with the enchant gem. The red, gold and blue items
        /// are optional helpers, all read from the item bag, and any of them may be null.
        /// </summary>
        internal static void Enchant(Character character, byte equipSlot, byte enchantItemSlot, byte redItemSlot, byte goldItemSlot, byte blueItemSlot)
        {
            ItemInstance Item_Equip = character.GetInventory(InventoryType.ItemBag).GetItem(equipSlot);
            ItemInstance Item_Enchant = character.GetInventory(InventoryType.ItemBag).GetItem(enchantItemSlot);
            ItemInstance Item_Red = character.GetInventory(InventoryType.ItemBag).GetItem(redItemSlot);
            ItemInstance Item_Gold = character.GetInventory(InventoryType.ItemBag).GetItem(goldItemSlot);
            ItemInstance Item_Blue = character.GetInventory(InventoryType.ItemBag).GetItem(blueItemSlot);
            if (Item_Equip != null && Item_Enchant != null)
            {
                // Only Weapon, Mace, ConvergenceWeapon, Shield and Jewelry classes can be
                // enchanted. Other classes get 2248.
                if (Item_Equip.Item.Class == ItemClass.Weapon ||
                    Item_Equip.Item.Class == ItemClass.Mace ||
                    Item_Equip.Item.Class == ItemClass.ConvergenceWeapon ||
                    Item_Equip.Item.Class == ItemClass.Shield ||
                    Item_Equip.Item.Class == ItemClass.Jewelry)
                {
                    if (Item_Enchant.Item.Class == ItemClass.EnchantGem)
                    {
                        // Rejects gear already at its limit. For example, with UpLimit 9 an item
                        // at +9 fails because 10 > 9.
                        if (Item_Equip.Upgrades + 1 > Item_Equip.Item.UpLimit)
                        {
                            new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2250).Send(character);
                            return;
                        }

                        // The gem only works up to its UpgradeResourceMax. Gear above that level
                        // is refused with the same code as the limit.
                        if (Item_Equip.Upgrades > Item_Enchant.Item.UpgradeResourceMax)
                        {
                            new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2250).Send(character);
                            return;
                        }                      
                        
                        if (Item_Equip.Item.Grade != Item_Enchant.Item.Grade)
                        {
                            new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2242).Send(character);
                            return;
                        }

                        // Every helper that is present must match the equipment's grade. A missing
                        // helper is skipped.
                        if ((Item_Red != null && Item_Red.Item.Grade != Item_Equip.Item.Grade) ||
                            (Item_Gold != null && Item_Gold.Item.Grade != Item_Equip.Item.Grade) ||
                            (Item_Blue != null && Item_Blue.Item.Grade != Item_Equip.Item.Grade))
                        {
                            new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2242).Send(character);
                            return;
                        }

                        // Ratios are in tenths of a percent. Success is the gem's ratio plus the
                        // gold's ratio plus 75. For example, gem 150 and gold 50 give 15 + 5 + 75
                        // = 95.
                        double successChancePercent = Item_Enchant.Item.UpgradeSuccessRatio / 10.0d;
                        if (Mathd.Odds(successChancePercent + (Item_Gold?.Item.UpgradeSuccessRatio / 10.0d ?? 0d) + 75d))
                        {
                            double luckChancePercent = Item_Enchant.Item.UpgradeLuckRatio / 10.0d;
                            // The luck roll gives +2 only when Upgrades + 2 stays strictly below
                            // UpLimit. With UpLimit 9, +6 can jump to +8, but +7 can only reach +8
                            // through the +1 path.
                            if (Mathd.Odds(luckChancePercent + (Item_Gold?.Item.UpgradeLuckRatio / 10.0d ?? 0d)) && Item_Equip.Upgrades + 2 < Item_Equip.Item.UpLimit)
                            {
                                Item_Equip.Upgrades += 2;
                                ItemService.Save(Item_Equip);
                                CharacterTitleService.UpgradeSuccess(character);
                                new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2244).Send(character);
                                
                            }
                            else
                            {
                                Item_Equip.Upgrades += 1;
                                ItemService.Save(Item_Equip);
                                CharacterTitleService.UpgradeSuccess(character);
                                new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2243).Send(character);
                            }
                            // Both success outcomes refresh the equipment cell with
                            // ItemState.Item.
                            new PROTO_NC_ITEM_CELLCHANGE_CMD(equipSlot, ItemState.Item, equipSlot, ItemState.Item, Item_Equip).Send(character);
                        }
                        else
                        {
                            // On failure the first roll is 2 percent per current level, minus the
                            // blue helper's ratio in tenths. It applies only above +3 and drops
                            // one level. For example, +5 with blue 40 gives 10 − 4 = 6.
                            double protectChancePercent = 2 * Item_Equip.Upgrades;
                            if (Mathd.Odds(protectChancePercent - (Item_Blue?.Item.UpgradeSuccessRatio / 10.0d ?? 0d)) && Item_Equip.Upgrades > 3)
                            {
                                Item_Equip.Upgrades -= 1;
                                ItemService.Save(Item_Equip);
                                CharacterTitleService.UpgradeFail(character);
                                new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2246).Send(character);
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(equipSlot, ItemState.Item, equipSlot, ItemState.Item, Item_Equip).Send(character);
                            }
                            else
                            {
                                // Otherwise the destroy roll is 1 percent per level, minus the red
                                // helper's ratio in tenths. It applies only above +6 and at Grade
                                // 3 or higher. For example, +8 with red 30 gives 5. The item is
                                // then removed and deleted.
                                double destroyChancePercent = Item_Equip.Upgrades;
                                if (Mathd.Odds(destroyChancePercent - (Item_Red?.Item.UpgradeSuccessRatio / 10.0d ?? 0d)) && Item_Equip.Upgrades > 6 && Item_Equip.Item.Grade >= 3)
                                {
                                    Item_Equip.Inventory.RemoveItem(Item_Equip);
                                    ItemService.Delete(Item_Equip);
                                    CharacterTitleService.UpgradeDestroy(character);
                                    new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2247).Send(character);
                                    new PROTO_NC_ITEM_CELLCHANGE_CMD(equipSlot, ItemState.Item, equipSlot, ItemState.Item, null).Send(character);
                                }
                                else
                                {
                                    // This plain failure leaves the level unchanged.
                                    CharacterTitleService.UpgradeFail(character);
                                    new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2245).Send(character);
                                }
                            }                           
                        }

                        // Materials are consumed on every outcome that reaches here. DecreaseLot
                        // is called for all four items, including optional helpers that may be
                        // null.
                        ItemService.DecreaseLot(character, Item_Enchant);
                        ItemService.DecreaseLot(character, Item_Red);
                        ItemService.DecreaseLot(character, Item_Gold);
                        ItemService.DecreaseLot(character, Item_Blue);
                        return;
                    }
                    new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2242).Send(character);
                    return;
                }
                new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2248).Send(character);
                return;
            }
            new PROTO_NC_ITEM_UPGRADE_ACK((ushort)2242).Send(character);
        }

        /// <summary>
        /// Rerolls random options on the equipment in equipSlot, using the material in stuffSlot.
        /// The reroll count rises and the material is consumed at once. The new options are
        /// generated on a duplicate stored in PendingReroll, so the real item keeps its stats until
        /// AcceptRandomOptions runs.
        /// </summary>
        internal static void ChangeRandomOptions(Character character, byte equipSlot, byte stuffSlot)
        {
            ItemInstance equip = character.GetInventory(InventoryType.ItemBag).GetItem(equipSlot);
            ItemInstance stuff = character.GetInventory(InventoryType.ItemBag).GetItem(stuffSlot);
            // The limit comes from Program.SingleData["LimitRandomOption"]. An item whose
            // RerollCount has reached it is refused, with equip passed even when it is null.
            if(equip == null || stuff == null || equip.RerollCount >= Program.SingleData["LimitRandomOption"])
            {
                new PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACK((ushort)12873, equip).Send(character);
                return;
            }
            equip.RerollCount++;
            ItemService.Save(equip);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(equip.InventoryNo, equip.GetState(), equip.InventoryNo, equip.GetState(), equip).Send(character);
            ItemService.DecreaseLot(character, stuff);
            // The duplicate keeps the original's Key, which AcceptRandomOptions uses to find the
            // real item again. A newer reroll replaces any pending one.
            character.PendingReroll = equip.Duplicate();
            character.PendingReroll.GenerateRandomOptions();
            new PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACK((ushort)12872, character.PendingReroll).Send(character);
        }

        /// <summary>
        /// Applies the pending reroll. It does nothing when none is pending or when no item-bag
        /// item has the pending Key. In that case PendingReroll is left set.
        /// </summary>
        internal static void AcceptRandomOptions(Character character)
        {
            if(character.PendingReroll == null)
            {
                return;
            }
            ItemInstance pendingReroll = character.GetInventory(InventoryType.ItemBag).Items.Find(i => i.Key == character.PendingReroll.Key);
            if (pendingReroll == null)
            {
                return;
            }
            // Only Stats are copied across. The reroll count and other fields stay as
            // ChangeRandomOptions left them.
            pendingReroll.Stats = character.PendingReroll.Stats;
            character.PendingReroll = null;
            ItemService.Save(pendingReroll);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(pendingReroll.InventoryNo, pendingReroll.GetState(), pendingReroll.InventoryNo, pendingReroll.GetState(), pendingReroll).Send(character);
            new PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_ACK((ushort)12872).Send(character);
        }

        /// <summary>
        /// Feeds the mover in mountReFromCell into the mover in mountUpgradeSlot to raise its Mount
        /// grade, both from the item bag. Non-movers, missing items and the charged-time rule all
        /// reply with 66.
        /// </summary>
        internal static void UpgradeMount(Character character, byte mountUpgradeSlot, byte mountReFromCell)
        {
            ItemInstance Item_Equip = character.GetInventory(InventoryType.ItemBag).GetItem(mountUpgradeSlot);
            ItemInstance Item_ReEquip = character.GetInventory(InventoryType.ItemBag).GetItem(mountReFromCell);
            if (Item_Equip != null && Item_ReEquip != null)
            {
                if (Item_Equip.Item.Class == ItemClass.Mover && Item_ReEquip.Item.Class == ItemClass.Mover)
                {
                    // The upgrade goes ahead when either mover has no charged effect or a
                    // KeepTimeHour of 0. It is refused only when both have a non-zero time.
                    if ((Item_Equip.Mount.Mover.Item.ChargedEffect?.KeepTimeHour ?? 0) == 0 ||
                        (Item_ReEquip.Mount.Mover.Item.ChargedEffect?.KeepTimeHour ?? 0) == 0)
                    {
                        // Grade 5 is the cap. An item already there gets 12846 and nothing is
                        // consumed.
                        if(Item_Equip.Mount.Grade >= 5)
                        {
                            new PROTO_NC_ITEM_MOVER_UPGRADE_ACK((ushort)12846, Item_Equip).Send(character);
                            return;
                        }
                        // Adds the material's grade, or 1 when that is 0, then clamps to 5. For
                        // example, grade 3 plus material 4 gives 7, stored as 5.
                        Item_Equip.Mount.Grade += (Item_ReEquip.Mount.Grade != 0 ? Item_ReEquip.Mount.Grade : (byte)1);
                        if(Item_Equip.Mount.Grade > 5)
                        {
                            Item_Equip.Mount.Grade = 5;
                        }
                        ItemService.Save(Item_Equip);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(mountUpgradeSlot, ItemState.Item, mountUpgradeSlot, ItemState.Item, Item_Equip).Send(character);
                        // The material mover is removed and deleted only after the upgraded item
                        // is saved and refreshed.
                        Item_ReEquip.Inventory.RemoveItem(Item_ReEquip);
                        ItemService.Delete(Item_ReEquip);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD(mountReFromCell, ItemState.Item, mountReFromCell, ItemState.Item, null).Send(character);
                        new PROTO_NC_ITEM_MOVER_UPGRADE_ACK((ushort)12840, Item_Equip).Send(character);
                        return;
                    }
                    new PROTO_NC_ITEM_MOVER_UPGRADE_ACK((ushort)66, Item_Equip).Send(character);
                    return;
                }
                new PROTO_NC_ITEM_MOVER_UPGRADE_ACK((ushort)66, Item_Equip).Send(character);
                return;
            }
            new PROTO_NC_ITEM_MOVER_UPGRADE_ACK((ushort)66, Item_Equip).Send(character);
        }

        /// <summary>
        /// Moves Cen from the character into the account-level UserCen. This needs the storage
        /// window open.
        /// </summary>
        internal static void DepositMoney(Character character, long amount)
        {
            if(!character.IsStorageOpen)
            {
                return;
            }
            // The request is clamped to what the character holds. For example, asking for 1500
            // with 1000 Cen deposits 1000.
            amount = Math.Min(character.Cen, amount);
            if(amount > character.Cen)
            {
                new PROTO_NC_ITEM_DEPOSIT_ACK((ushort)3971, character.UserCen).Send(character);
                return;
            }
            // A request of zero or less, or an empty purse, ends with no reply.
            if(amount <= 0)
            {
                return;
            }
            character.UserCen += amount;
            character.Cen -= amount;
            // Both balances are saved, then the client gets the new Cen and the new UserCen.
            CharacterService.SaveMoney(character);
            CharacterService.SaveUserMoney(character);
            new PROTO_NC_CHAR_CENCHANGE_CMD(character.Cen).Send(character);
            new PROTO_NC_ITEM_DEPOSIT_ACK((ushort)3968, character.UserCen).Send(character);
        }

        /// <summary>
        /// Mirrors DepositMoney in the other direction: it is clamped to UserCen, ends silently on
        /// zero or less, and saves both balances.
        /// </summary>
        internal static void WithdrawMoney(Character character, long amount)
        {
            if (!character.IsStorageOpen)
            {
                return;
            }
            amount = Math.Min(character.UserCen, amount);
            if (amount > character.UserCen)
            {
                new PROTO_NC_ITEM_WITHDRAW_ACK((ushort)3971, character.UserCen).Send(character);
                return;
            }
            if (amount <= 0)
            {
                return;
            }
            character.UserCen -= amount;
            character.Cen += amount;
            CharacterService.SaveMoney(character);
            CharacterService.SaveUserMoney(character);
            new PROTO_NC_CHAR_CENCHANGE_CMD(character.Cen).Send(character);
            new PROTO_NC_ITEM_WITHDRAW_ACK((ushort)3968, character.UserCen).Send(character);
        }

        /// <summary>
        /// Opens personal storage from anywhere. This needs CanStorageAnywhere, and the character
        /// must not already have storage open, be trading, or have guild storage open.
        /// </summary>
        internal static void OpenStorage(Character character)
        {
            if(!character.CanStorageAnywhere || character.IsStorageOpen || character.IsTrading || character.IsGuildStorageOpen)
            {
                return;
            }
            // Sends four OPENSTORAGE commands, indices 0 to 3, before setting the flag that Move,
            // Split and the money methods check.
            for (ushort i = 0; i < 4; i++)
            {
                new PROTO_NC_MENU_OPENSTORAGE_CMD(character, i).Send(character);
            }
            character.IsStorageOpen = true;
        }

        /// <summary>
        /// Gives a reward item to a character found by name. Any failed lookup returns silently:
        /// the character, the item index to ID, the ID to Item info, or a free reward-bag cell.
        /// </summary>
        internal static void HolyPromiseReward(string charName, string itemIndx, byte lot, byte upgrade, int str, int end, int dex, int @int, int spr)
        {
            if(!CharacterService.TryGetCharacter(charName, out Character receiver))
            {
                return;
            }
            if(!Program.ItemIDs.TryGetValue(itemIndx, out ushort itemID))
            {
                return;
            }
            if(!Program.ItemInfo.TryGetValue(itemID, out Item item))
            {
                return;
            }
            // The free cell only proves there is space. It is not passed to ItemService.Give.
            if(!receiver.GetInventory(InventoryType.RewardBag).GetFreeSlot(out byte cell))
            {
                return;
            }
            // A fresh instance gets the given upgrade level and all five stat options, even when a
            // value is 0, before Give puts lot units into the reward bag.
            ItemInstance itemInstance = ItemService.Instantiate(item);
            itemInstance.Upgrades = upgrade;
            itemInstance.SetOption(ItemOptionType.Strength, str);
            itemInstance.SetOption(ItemOptionType.Endurance, end);
            itemInstance.SetOption(ItemOptionType.Dexterity, dex);
            itemInstance.SetOption(ItemOptionType.Intelligence, @int);
            itemInstance.SetOption(ItemOptionType.Spirit, spr);
            ItemService.Give(itemInstance, lot, receiver, InventoryType.RewardBag);
        }
    }
}
