/*
 * Holds the item and character structure writers that several messages share, and the item
 * messages built from them. Cell and Location pack a box or ItemState with a slot into one ushort.
 * WriteItemInfo writes a stackable's lot, or a gear item's upgrade, reroll count, options and
 * gems, and ItemInfoSize counts the bytes of that same info so messages can prefix it. The message
 * classes call these writers, or write error codes and values directly after the command header,
 * in the order the client reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;

namespace REDLib.Networking.Messages.Structures.Item
{
    /// <summary>Structures several messages share: texts, item slots and infos, shapes, dates.</summary>
    internal static class MessageWriter
    {
        /// <summary>A text prefixed with its length in one byte (at most 255 bytes).</summary>
        internal static void WriteText(NetworkMessage msg, string text)
        {
            // A null text is sent as length 0. The cap counts UTF-8 bytes, not characters.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            int length = Math.Min(bytes.Length, 255);
            msg.Write((byte)length);
            msg.Write(bytes.Take(length).ToArray());
        }

        /// <summary>A text in exactly length bytes, cut or padded with 0 bytes (safe for any text).</summary>
        internal static void WriteFixed(NetworkMessage msg, string text, int length)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            // The new array starts zeroed, so a shorter text is followed by 0 bytes. A longer text
            // is cut at length bytes.
            var field = new byte[length];
            Array.Copy(bytes, field, Math.Min(bytes.Length, length));
            msg.Write(field);
        }

        /// <summary>An inventory cell (ITEM_INVEN): the box in the high 6 bits, the slot in the low 10.</summary>
        internal static ushort Location(int box, int slot) => (ushort)((box << 10) | (slot & 0x3FF));

        /// <summary>The same cell from an ItemState, which is already the cell's high byte.</summary>
        internal static ushort Cell(ItemState state, int slot) => (ushort)(((byte)state << 8) | (slot & 0xFF));

        /// <summary>The random options an item carries, as (type, value) pairs.</summary>
        private static List<KeyValuePair<byte, ushort>> Options(ItemInstance item)
        {
            // Returns only nonzero bonuses. The pair's key is the bonus's index in the array
            // below, from STR at 0 to MaxHP at 7. For example, a DEX bonus of 5 with all others 0
            // gives one pair (2, 5).
            var options = new List<KeyValuePair<byte, ushort>>();
            // An item without Stats has no options.
            if (item.Stats == null)
                return options;
            int[] values =
            {
                item.Stats.BonusSTR, item.Stats.BonusEND, item.Stats.BonusDEX, item.Stats.BonusINT, item.Stats.BonusSPR,
                item.Stats.BonusAim, item.Stats.BonusEvasion, item.Stats.BonusMaxHP
            };
            for (byte i = 0; i < values.Length; i++)
                if (values[i] != 0)
                    options.Add(new KeyValuePair<byte, ushort>(i, (ushort)values[i]));
            return options;
        }

        /// <summary>
        /// An item counts as stackable when its MaxLot is above 1. Stackables get the short info
        /// form.
        /// </summary>
        private static bool IsStackable(ItemInstance item) => item.Item.MaxLot > 1;

        /// <summary>The size of an item's info as WriteItemInfo writes it.</summary>
        internal static int ItemInfoSize(ItemInstance item)
        {
            // Must match WriteItemInfo byte for byte: the null case is 2 bytes (0xFFFF), a
            // stackable is ID plus one lot byte, and gear is ID, upgrade, reroll count, option
            // count, 3 bytes per option, socket count and 2 bytes per socket. For example, gear
            // with two options and one gem is 2+1+1+1+6+1+2 = 14.
            if (item == null)
                return 2;
            if (IsStackable(item))
                return 2 + 1;
            return 2 + 1 + 1 + 1 + Options(item).Count * 3 + 1 + item.Sockets.Count * 2;
        }

        /// <summary>An item's info: its id, then its lot (stackables) or upgrade, reroll count, options and gems.
        /// No item is the id 0xFFFF.</summary>
        internal static void WriteItemInfo(NetworkMessage msg, ItemInstance item)
        {
            if (item == null)
            {
                msg.Write(ushort.MaxValue);
                return;
            }

            // From here the layout must stay in step with ItemInfoSize. Any field added or resized
            // here changes the size byte that callers write first.
            msg.Write(item.Item.ID);
            if (IsStackable(item))
            {
                msg.Write(item.Lot);
                return;
            }

            // For gear, the upgrade level is followed by the reroll count.
            msg.Write(item.Upgrades);
            msg.Write(item.RerollCount);
            var options = Options(item);
            // Options are written as the count, then each option's type byte and ushort value, in
            // index order.
            msg.Write((byte)options.Count);
            foreach (var option in options)
            {
                msg.Write(option.Key);
                msg.Write(option.Value);
            }
            // Then the gem count and the ID of each socketed gem.
            msg.Write((byte)item.Sockets.Count);
            foreach (var socket in item.Sockets)
                msg.Write(socket.ID);
        }

        /// <summary>PROTO_ITEMPACKET_INFORM: the size of what follows, the cell, the item info.</summary>
        internal static void WriteItemPacket(NetworkMessage msg, ItemInstance item)
        {
            // The size byte counts the 2-byte cell plus the info. For example, a stackable gives 2
            // + 3 = 5. The item must not be null, because GetState is called on it.
            msg.Write((byte)(2 + ItemInfoSize(item)));
            // The cell's high byte is the item's state and its low byte is InventoryNo.
            msg.Write(Cell(item.GetState(), item.InventoryNo));
            WriteItemInfo(msg, item);
        }

        /// <summary>PROTO_AVATAR_SHAPE_INFO: race, class and gender in one byte, then hair, hair colour and face.</summary>
        internal static void WriteShape(NetworkMessage msg, Character character)
        {
            // Bit 0 is always set, the class is masked to 5 bits in bits 2 to 6 and gender is bit
            // 7; bit 1 stays 0. For example, class 3 and gender 1 give 0x01 | 0x0C | 0x80 = 0x8D.
            msg.Write((byte)(0x01 | (((byte)character.Class & 0x1F) << 2) | (((byte)character.Gender & 0x01) << 7)));
            msg.Write(character.Hair);
            msg.Write(character.HairColor);
            msg.Write(character.Face);
        }

        /// <summary>CHARBRIEFINFO_CAMP: the mini house a character has pitched.</summary>
        internal static void WriteCamp(NetworkMessage msg, Character character)
        {
            // The camp's item ID, or 0xFFFF when there is no mini house or its MiniHouse item is
            // null. Ten zero bytes follow.
            msg.Write(character.MiniHouse?.MiniHouse == null ? ushort.MaxValue : character.MiniHouse.MiniHouse.Item.ID);
            msg.Write(new byte[10]);
        }

        /// <summary>ShineDateTime: minutes, hours, day, month (from 0) and years since 1900 packed in 32 bits.</summary>
        internal static uint ShineDateTime(DateTime date)
        {
            // Minutes fill bits 0 to 5, hours bits 6 to 10, day bits 11 to 15, month minus 1 bits
            // 16 to 19 and year minus 1900 bits 20 to 27. For example, 13:45 gives the low 11 bits
            // 13<<6 | 45 = 877. Years past 1900 + 255 wrap in their 8 bits.
            return (uint)(date.Minute & 0x3F)
                | (uint)(date.Hour & 0x1F) << 6
                | (uint)(date.Day & 0x1F) << 11
                | (uint)((date.Month - 1) & 0x0F) << 16
                | (uint)((date.Year - 1900) & 0xFF) << 20;
        }

        /// <summary>CHARGEDBUFF_INFO.</summary>
        internal static void WriteChargedBuff(NetworkMessage msg, ChargedBuff buff)
        {
            // Key is written as uint, followed by the buff ID and then the use and end dates in
            // the packed form above.
            msg.Write((uint)buff.Key);
            msg.Write(buff.ID);
            msg.Write(ShineDateTime(buff.UseDate));
            msg.Write(ShineDateTime(buff.EndDate));
        }

        /// <summary>ABSTATE_INFORMATION: the state, its time left (ms), its strength.</summary>
        internal static void WriteAbState(NetworkMessage msg, AbStateInstance abstate)
        {
            msg.Write((uint)abstate.AbState.Index);
            // A negative time left is clamped to 0, so an expired state is not sent as a huge
            // uint.
            msg.Write((uint)Math.Max(0, abstate.KeepTime));
            msg.Write((uint)abstate.Strength);
        }
    }

    public class PROTO_NC_ITEM_BUY_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_BUY_ACK(ItemBuyErrorCode error) : base(NETCOMMAND.NC_ITEM_BUY_ACK)
        {
            // Each of these error replies carries only its error enum, cast to ushort.
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_SELL_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_SELL_ACK(ItemSellErrorCode error) : base(NETCOMMAND.NC_ITEM_SELL_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_REPURCHASE_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_REPURCHASE_ACK(ItemRepurchaseErrorCode error) : base(NETCOMMAND.NC_ITEM_REPURCHASE_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_DROP_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_DROP_ACK(ItemDropErrorCode error) : base(NETCOMMAND.NC_ITEM_DROP_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_EQUIP_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_EQUIP_ACK(ItemEquipErrorCode error) : base(NETCOMMAND.NC_ITEM_EQUIP_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_UNEQUIP_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_UNEQUIP_ACK(ItemUnequipErrorCode error) : base(NETCOMMAND.NC_ITEM_UNEQUIP_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_RELOC_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_RELOC_ACK(ItemMoveErrorCode error) : base(NETCOMMAND.NC_ITEM_RELOC_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_SPLIT_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_SPLIT_ACK(ItemSplitErrorCode error) : base(NETCOMMAND.NC_ITEM_SPLIT_ACK)
        {
            Write((ushort)error);
        }
    }

    public class PROTO_NC_ITEM_UPGRADE_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_UPGRADE_ACK(ushort error) : base(NETCOMMAND.NC_ITEM_UPGRADE_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_ACK(ushort error) : base(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACCEPT_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACK : NetworkMessage
    {
        /// <summary>The rerolled item, its slot and its new info (options included).</summary>
        public PROTO_NC_ITEM_RANDOMOPTION_CHANGE_ACK(ushort error, ItemInstance item) : base(NETCOMMAND.NC_ITEM_RANDOMOPTION_CHANGE_ACK)
        {
            Write(error);
            // With no item, slot 0 is written and WriteItemInfo sends the ID 0xFFFF.
            Write(item == null ? (byte)0 : item.InventoryNo);
            MessageWriter.WriteItemInfo(this, item);
        }
    }

    public class PROTO_NC_ITEM_CELLCHANGE_CMD : NetworkMessage
    {
        /// <summary>The cell swapped with, the cell updated and what the updated cell now holds.</summary>
        public PROTO_NC_ITEM_CELLCHANGE_CMD(int exchangeCell, ItemState exchangeState, int locationCell, ItemState locationState, ItemInstance item = null)
            : base(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD)
        {
            // Both cells are packed with Cell, so each state sits in the high byte. For example, a
            // state byte of 0x08 with slot 3 gives 0x0803. Slots above 255 lose their high bits,
            // so 300 becomes 44.
            Write(MessageWriter.Cell(exchangeState, exchangeCell));
            Write(MessageWriter.Cell(locationState, locationCell));
            // A null item writes 0xFFFF, which marks the updated cell as empty.
            MessageWriter.WriteItemInfo(this, item);
        }

        /// <summary>A cell change already written by another server (a guild storage move).</summary>
        public PROTO_NC_ITEM_CELLCHANGE_CMD(byte[] payload) : base(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD)
        {
            // A null payload sends the bare command with no body.
            if (payload != null)
                Write(payload);
        }
    }

    public class PROTO_NC_ITEM_EQUIPCHANGE_CMD : NetworkMessage
    {
        /// <summary>The cell the item came from, the equip slot it went to and the item now there.</summary>
        public PROTO_NC_ITEM_EQUIPCHANGE_CMD(int exchangeCell, ItemState exchangeState, int equipSlot, ItemInstance item = null)
            : base(NETCOMMAND.NC_ITEM_EQUIPCHANGE_CMD)
        {
            Write(MessageWriter.Cell(exchangeState, exchangeCell));
            // The equip slot is cut to one byte, where the cells on either side are ushorts.
            Write((byte)equipSlot);
            MessageWriter.WriteItemInfo(this, item);
        }
    }

    public class PROTO_NC_ITEM_CHARGEDINVENOPEN_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_CHARGEDINVENOPEN_ACK(ushort error, byte page, IList<UserChargedItem> items) : base(NETCOMMAND.NC_ITEM_CHARGEDINVENOPEN_ACK)
        {
            Write(error);
            Write(page);
            // The count is a ushort here, not a byte. A null list writes 0 and stops after it.
            Write((ushort)(items?.Count ?? 0));
            if (items == null)
                return;
            foreach (var item in items)
            {
                // Each entry is order, goods and amount as uint, then the register date packed by
                // ShineDateTime.
                Write((uint)item.Order);
                Write((uint)item.Goods);
                Write((uint)item.Amount);
                Write(MessageWriter.ShineDateTime(item.RegisterDate));
            }
        }
    }

    public class PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_CHAT_COLOR_CHANGE_ACK(ushort error, byte colorIndex) : base(NETCOMMAND.NC_ITEM_CHAT_COLOR_CHANGE_ACK)
        {
            Write(error);
            Write(colorIndex);
        }
    }

    public class PROTO_NC_ITEM_DEPOSIT_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_DEPOSIT_ACK(ushort error, long storedCen) : base(NETCOMMAND.NC_ITEM_DEPOSIT_ACK)
        {
            Write(error);
            // The stored amount follows the error, as a ulong.
            Write((ulong)storedCen);
        }
    }

    public class PROTO_NC_ITEM_WITHDRAW_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_WITHDRAW_ACK(ushort error, long storedCen) : base(NETCOMMAND.NC_ITEM_WITHDRAW_ACK)
        {
            Write(error);
            Write((ulong)storedCen);
        }
    }

    public class PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_ENCHANT_ADD_GEM_ACK(ushort error, ItemInstance equip, ushort gemID, byte socketIndex) : base(NETCOMMAND.NC_ITEM_ENCHANT_ADD_GEM_ACK)
        {
            Write(error);
            // A null equip item writes slot 0. The gem ID and socket index are written after it.
            Write(equip == null ? (byte)0 : equip.InventoryNo);
            Write(gemID);
            Write(socketIndex);
        }
    }

    public class PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_ACK(long amount) : base(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_ACK)
        {
            Write((ulong)amount);
        }
    }

    public class PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK(long amount) : base(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK)
        {
            Write((ulong)amount);
        }
    }

    public class PROTO_NC_ITEM_MOVER_UPGRADE_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_MOVER_UPGRADE_ACK(ushort error, ItemInstance mover) : base(NETCOMMAND.NC_ITEM_MOVER_UPGRADE_ACK)
        {
            Write(error);
            // A null mover item writes slot 0 and upgrade level 0.
            Write(mover == null ? (byte)0 : mover.InventoryNo);
            Write(mover == null ? (byte)0 : mover.Upgrades);
        }
    }

    public class PROTO_NC_ITEM_PICK_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_PICK_ACK(DropItem drop, int lot, ushort error) : base(NETCOMMAND.NC_ITEM_PICK_ACK)
        {
            // The drop and its ItemInstance must be set, since the item ID is read from them. The
            // lot is written as uint, followed by the error and the drop's handle.
            Write(drop.ItemInstance.Item.ID);
            Write((uint)lot);
            Write(error);
            Write((ushort)drop.Handle);
        }
    }

    public class PROTO_NC_ITEM_REWARDINVENOPEN_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_REWARDINVENOPEN_ACK(IList<ItemInstance> items) : base(NETCOMMAND.NC_ITEM_REWARDINVENOPEN_ACK)
        {
            // A null list writes count 0. Otherwise at most 255 item packets follow.
            var list = items?.Take(255).ToList() ?? new List<ItemInstance>();
            Write((byte)list.Count);
            foreach (var item in list)
                MessageWriter.WriteItemPacket(this, item);
        }
    }

    public class PROTO_NC_ITEM_SELL_ITEM_LIST_CMD : NetworkMessage
    {
        /// <summary>The items sold to a merchant that can still be bought back.</summary>
        public PROTO_NC_ITEM_SELL_ITEM_LIST_CMD(Inventory inventory) : base(NETCOMMAND.NC_ITEM_SELL_ITEM_LIST_CMD)
        {
            // A null inventory writes count 0.
            var list = inventory?.Items.Take(255).ToList() ?? new List<ItemInstance>();
            Write((byte)list.Count);
            foreach (var item in list)
            {
                Write((ushort)item.InventoryNo);
                // Each entry is the slot as ushort, then the byte size of the info from
                // ItemInfoSize, then the info itself. The size byte has to agree with what
                // WriteItemInfo then writes.
                Write((byte)MessageWriter.ItemInfoSize(item));
                MessageWriter.WriteItemInfo(this, item);
            }
        }
    }

    public class PROTO_NC_ITEM_SELL_ITEM_INSERT_CMD : NetworkMessage
    {
        public PROTO_NC_ITEM_SELL_ITEM_INSERT_CMD(ItemInstance item) : base(NETCOMMAND.NC_ITEM_SELL_ITEM_INSERT_CMD)
        {
            // The same entry layout as one element of SELL_ITEM_LIST.
            Write((ushort)item.InventoryNo);
            Write((byte)MessageWriter.ItemInfoSize(item));
            MessageWriter.WriteItemInfo(this, item);
        }
    }

    public class PROTO_NC_ITEM_SELL_ITEM_DELETE_CMD : NetworkMessage
    {
        public PROTO_NC_ITEM_SELL_ITEM_DELETE_CMD(ushort handle) : base(NETCOMMAND.NC_ITEM_SELL_ITEM_DELETE_CMD)
        {
            Write(handle);
        }
    }

    public class PROTO_NC_ITEM_USE_ACK : NetworkMessage
    {
        public PROTO_NC_ITEM_USE_ACK(ushort error, ItemInstance item, byte inventoryType) : base(NETCOMMAND.NC_ITEM_USE_ACK)
        {
            Write(error);
            // Location packs the inventory type into the top 6 bits and the slot into the low 10.
            // For example, type 2 and slot 5 give 2<<10 | 5 = 0x0805. A null item writes slot 0
            // and item ID 0xFFFF.
            Write(MessageWriter.Location(inventoryType, item?.InventoryNo ?? 0));
            Write(item == null ? ushort.MaxValue : item.Item.ID);
        }
    }
}
