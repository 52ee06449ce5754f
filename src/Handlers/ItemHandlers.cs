/*
 * Decodes item, shop, storage and enchant requests: each handler reads its fields from the
 * NetworkMessage in wire order, then passes them with the sending client's character to ItemLogic,
 * TradeLogic or UserLogic. The handlers keep no state of their own, and the MessageHandler
 * attribute ties each static method to one NETCOMMAND value. Because fields are read one after
 * another from the same position, the order and width of every Read call must match the message
 * layout, or each later field is taken from the wrong offset.
 */
using System;
using REDLib;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class ItemHandlers
    {
        [MessageHandler(NETCOMMAND.NC_ITEM_BUY_REQ)]
        public static void NC_ITEM_BUY_REQ(NetworkMessage Msg)
        {
            // Buying names an item by a 16-bit ID, while the sell handler below names an inventory
            // cell; both follow it with a 32-bit lot.
            ushort itemID = Msg.ReadUInt16();
            int lot = Msg.ReadInt32();
            TradeLogic.BuyItem(Msg.Client.Character, itemID, lot);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_SELL_REQ)]
        public static void NC_ITEM_SELL_REQ(NetworkMessage Msg)
        {
            byte cell = Msg.ReadByte();
            int lot = Msg.ReadInt32();
            TradeLogic.SellItem(Msg.Client.Character, cell, lot);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_RELOC_REQ)]
        public static void NC_ITEM_RELOC_REQ(NetworkMessage Msg)
        {
            // The source cell and its type come first, then the destination slot and its type.
            // Both type bytes are cast to ItemState with no range check here, so ItemLogic.Move
            // receives whatever value was sent.
            byte itemCell = Msg.ReadByte();
            byte itemType = Msg.ReadByte();
            byte informSlot = Msg.ReadByte();
            byte informType = Msg.ReadByte();
            ItemLogic.Move(Msg.Client.Character, itemCell, (ItemState)itemType, informSlot, (ItemState)informType);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_SPLIT_REQ)]
        public static void NC_ITEM_SPLIT_REQ(NetworkMessage Msg)
        {
            byte itemCell = Msg.ReadByte();
            byte itemType = Msg.ReadByte();
            byte informSlot = Msg.ReadByte();
            byte informType = Msg.ReadByte();
            // The count takes four bytes in the message, so all four must be read to keep later
            // fields aligned, but the cast narrows it to a byte before Split.
            int count = Msg.ReadInt32();
            ItemLogic.Split(Msg.Client.Character, itemCell, (ItemState)itemType, informSlot, (ItemState)informType, (byte)count);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_EQUIP_REQ)]
        public static void NC_ITEM_EQUIP_REQ(NetworkMessage Msg)
        {
            byte cell = Msg.ReadByte();
            // Only the source cell is sent; the minimon request below also supplies a destination
            // cell and uses the two-argument Equip overload.
            ItemLogic.Equip(Msg.Client.Character, cell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_MINIMON_EQUIP_REQ)]
        public static void NC_ITEM_MINIMON_EQUIP_REQ(NetworkMessage Msg)
        {
            byte cell = Msg.ReadByte();
            byte toCell = Msg.ReadByte();
            ItemLogic.Equip(Msg.Client.Character, cell, toCell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_UNEQUIP_REQ)]
        public static void NC_ITEM_UNEQUIP_REQ(NetworkMessage Msg)
        {
            byte cell = Msg.ReadByte();
            // The source equip cell comes first and the destination cell second; swapping the
            // reads would swap the cells passed to Unequip.
            byte toCell = Msg.ReadByte();
            ItemLogic.Unequip(Msg.Client.Character, cell, toCell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_REPURCHASE_REQ)]
        public static void NC_ITEM_REPURCHASE_REQ(NetworkMessage Msg)
        {
            // Repurchase names the item by a 16-bit handle, not by an inventory cell.
            ushort handle = Msg.ReadUInt16();
            TradeLogic.RePurchaseItem(Msg.Client.Character, handle);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_DROP_REQ)]
        public static void NC_ITEM_DROP_REQ(NetworkMessage Msg)
        {
            byte itemCell = Msg.ReadByte();
            byte itemType = Msg.ReadByte();
            // Unlike Move and Split, the type byte is passed as a raw byte, not cast to ItemState.
            // The lot is followed by x and y as 32-bit coordinates.
            int lot = Msg.ReadInt32();
            int x = Msg.ReadInt32();
            int y = Msg.ReadInt32();
            ItemLogic.Drop(Msg.Client.Character, itemCell, itemType, lot, x, y);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_PICK_REQ)]
        public static void NC_ITEM_PICK_REQ(NetworkMessage Msg)
        {
            // Picking up names the item by a 16-bit handle rather than by a cell.
            ushort handle = Msg.ReadUInt16();
            ItemLogic.Pick(Msg.Client.Character, handle);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_USE_REQ)]
        public static void NC_ITEM_USE_REQ(NetworkMessage Msg)
        {
            byte itemCell = Msg.ReadByte();
            byte itemType = Msg.ReadByte();
            ItemLogic.Use(Msg.Client.Character, itemCell, itemType);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_AUTO_ARRANGE_INVEN_REQ)]
        public static void NC_ITEM_AUTO_ARRANGE_INVEN_REQ(NetworkMessage msg)
        {
            // The message has no payload, so only the character is passed on; the accept handler
            // for random options works the same way.
            ItemLogic.AutoArrange(msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_REWARDINVENOPEN_REQ)]
        public static void NC_ITEM_REWARDINVENOPEN_REQ(NetworkMessage msg)
        {
            ushort page = msg.ReadUInt16();
            ItemLogic.SendRewards(msg.Client.Character, page);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_CHARGEDINVENOPEN_REQ)]
        public static void NC_ITEM_CHARGEDINVENOPEN_REQ(NetworkMessage msg)
        {
            ushort page = msg.ReadUInt16();
            // Charged items go through UserLogic, while reward pages in the previous handler go
            // through ItemLogic; both read the page as a 16-bit value.
            UserLogic.SendChargedItems(msg.Client.Character, page);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_CHAT_COLOR_CHANGE_REQ)]
        public static void NC_ITEM_CHAT_COLOR_CHANGE_REQ(NetworkMessage msg)
        {
            byte cell = msg.ReadByte();
            ItemLogic.ChatColorRoll(msg.Client.Character, cell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_ENCHANT_ADD_GEM_REQ)]
        public static void NC_ITEM_ENCHANT_ADD_GEM_REQ(NetworkMessage msg)
        {
            byte itemCell = msg.ReadByte();
            byte itemType = msg.ReadByte();
            // The gem stone is named by its own cell and type, in the same two-byte form as the
            // target item.
            byte stoneCell = msg.ReadByte();
            byte stoneType = msg.ReadByte();
            ItemLogic.AddGem(msg.Client.Character, itemCell, itemType, stoneCell, stoneType);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_UPGRADE_REQ)]
        public static void NC_ITEM_UPGRADE_REQ(NetworkMessage msg)
        {
            byte equipCell = msg.ReadByte();
            byte enchantCell = msg.ReadByte();
            byte redCell = msg.ReadByte();
            byte blueCell = msg.ReadByte();
            // The four bytes are read and discarded only to advance past them. Without this read,
            // goldCell would take the first byte of that value.
            msg.ReadInt32(); // Unknown.
            byte goldCell = msg.ReadByte();
            // The arguments are not in read order: goldCell is passed before blueCell to match
            // Enchant's parameters, although blue comes first in the message.
            ItemLogic.Enchant(msg.Client.Character, equipCell, enchantCell, redCell, goldCell, blueCell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_REQ)]
        public static void NC_ITEM_RANDOMOPTION_CHANGE_REQ(NetworkMessage msg)
        {
            byte itemCell = msg.ReadByte();
            byte stuffCell = msg.ReadByte();
            ItemLogic.ChangeRandomOptions(msg.Client.Character, itemCell, stuffCell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_REQ)]
        public static void NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_REQ(NetworkMessage msg)
        {
            ItemLogic.AcceptRandomOptions(msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_MOVER_UPGRADE_REQ)]
        public static void NC_ITEM_MOVER_UPGRADE_REQ(NetworkMessage msg)
        {
            byte itemCell = msg.ReadByte();
            byte materialCell = msg.ReadByte();
            ItemLogic.UpgradeMount(msg.Client.Character, itemCell, materialCell);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_DEPOSIT_REQ)]
        public static void NC_ITEM_DEPOSIT_REQ(NetworkMessage msg)
        {
            // The amount is a signed 64-bit value and is passed as read; this handler does no
            // bounds check, and neither does the withdraw handler below.
            long cen = msg.ReadInt64();
            ItemLogic.DepositMoney(msg.Client.Character, cen);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_WITHDRAW_REQ)]
        public static void NC_ITEM_WITHDRAW_REQ(NetworkMessage msg)
        {
            long cen = msg.ReadInt64();
            ItemLogic.WithdrawMoney(msg.Client.Character, cen);
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_ACCOUNT_STORAGE_CLOSE_CMD)]
        public static void NC_ITEM_ACCOUNT_STORAGE_CLOSE_CMD(NetworkMessage msg)
        {
            // Closing just clears the flag in place, while the open command below delegates to
            // ItemLogic.OpenStorage.
            msg.Client.Character.IsStorageOpen = false;
        }

        [MessageHandler(NETCOMMAND.NC_ITEM_ACCOUNT_STORAGE_OPEN_CMD)]
        public static void NC_ITEM_ACCOUNT_STORAGE_OPEN_CMD(NetworkMessage msg)
        {
            ItemLogic.OpenStorage(msg.Client.Character);
        }
    }
}
