/*
 * Builds the booth messages a zone sends: acknowledgements that carry only an error code, the
 * goods shown on entering or refreshing a booth, and notices about other characters' booths. Each
 * message class writes its fields into the payload in its constructor, so the order of the Write
 * calls is the wire layout. BoothWriter holds the layout shared by the entry, refresh and search
 * answers. There, each good is a length-prefixed entry, and each list is capped at 255 entries
 * because its count goes out as one byte.
 */
using System.Collections.Generic;
using System.Linq;
using REDLib.GameObjects.Characters;
using REDLib.MiniHouse;
using REDLib.Networking.Messages.Structures.Item;
using GameBooth = REDLib.GameObjects.Items.Booth;

namespace REDLib.Networking.Messages.Structures.Booth
{
    /// <summary>The goods of a booth as its entry and refresh messages list them.</summary>
    internal static class BoothWriter
    {
        /// <summary>
        /// The error code for a request that worked; WriteBooth lists goods only with it, and the
        /// interior start answer always sends it.
        /// </summary>
        internal const ushort Success = 2625;
        /// <summary>
        /// Bytes a signboard text takes: NetworkMessage.Write(string, int) cuts longer UTF-8 text
        /// and pads shorter text with 0 bytes.
        /// </summary>
        internal const int SignboardLength = 30;

        internal static void WriteBoothItem(NetworkMessage msg, BoothItem item)
        {
            // The leading byte gives the size of the rest of the entry, not counting itself: 1
            // byte slot, 8 bytes unit cost, 4 bytes lot, plus the item info, so an item info of 20
            // bytes makes it 33.
            msg.Write((byte)(1 + 8 + 4 + MessageWriter.ItemInfoSize(item.Item)));
            msg.Write(item.BoothSlot);
            msg.Write((ulong)item.UnitCost);
            msg.Write((uint)item.TotalLot);
            MessageWriter.WriteItemInfo(msg, item.Item);
        }

        /// <summary>The answer to entering or refreshing a booth: the error, the owner, and its goods when it worked.</summary>
        internal static void WriteBooth(NetworkMessage msg, ushort error, GameBooth booth)
        {
            msg.Write(error);
            // ushort.MaxValue (0xFFFF) is sent when there is no booth or no owner, so the owner
            // field is always present.
            msg.Write(booth?.Owner == null ? ushort.MaxValue : (ushort)booth.Owner.Handle);
            // On any error, or with no booth, the count is 0 and no goods follow; on success only
            // the first 255 goods are sent, since the count below is a single byte.
            var items = error == Success && booth != null ? booth.Items.Take(255).ToList() : new List<BoothItem>();
            msg.Write((byte)items.Count);
            foreach (var item in items)
                WriteBoothItem(msg, item);
        }
    }

    public class PROTO_NC_BOOTH_OPEN_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_OPEN_ACK(ushort error) : base(NETCOMMAND.NC_BOOTH_OPEN_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_BOOTH_CLOSE_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_CLOSE_ACK(ushort error) : base(NETCOMMAND.NC_BOOTH_CLOSE_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_BOOTH_ITEMTRADE_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_ITEMTRADE_ACK(ushort error) : base(NETCOMMAND.NC_BOOTH_ITEMTRADE_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_BOOTH_INTERIORSTART_ACK : NetworkMessage
    {
        /// <summary>Sent once the booth is being rearranged, so it answers success.</summary>
        public PROTO_NC_BOOTH_INTERIORSTART_ACK() : base(NETCOMMAND.NC_BOOTH_INTERIORSTART_ACK)
        {
            Write(BoothWriter.Success);
        }
    }

    public class PROTO_NC_BOOTH_ENTRY_SELL_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_ENTRY_SELL_ACK(ushort error, GameBooth booth) : base(NETCOMMAND.NC_BOOTH_ENTRY_SELL_ACK)
        {
            BoothWriter.WriteBooth(this, error, booth);
        }
    }

    public class PROTO_NC_BOOTH_ENTRY_BUY_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_ENTRY_BUY_ACK(ushort error, GameBooth booth) : base(NETCOMMAND.NC_BOOTH_ENTRY_BUY_ACK)
        {
            BoothWriter.WriteBooth(this, error, booth);
        }
    }

    public class PROTO_NC_BOOTH_REFRESH_SELL_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_REFRESH_SELL_ACK(ushort error, GameBooth booth) : base(NETCOMMAND.NC_BOOTH_REFRESH_SELL_ACK)
        {
            BoothWriter.WriteBooth(this, error, booth);
        }
    }

    public class PROTO_NC_BOOTH_REFRESH_BUY_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_REFRESH_BUY_ACK(ushort error, GameBooth booth) : base(NETCOMMAND.NC_BOOTH_REFRESH_BUY_ACK)
        {
            BoothWriter.WriteBooth(this, error, booth);
        }
    }

    public class PROTO_NC_BOOTH_BUYREFRESH_CMD : NetworkMessage
    {
        /// <summary>A booth slot's lot after a trade.</summary>
        public PROTO_NC_BOOTH_BUYREFRESH_CMD(byte boothSlot, ushort lot) : base(NETCOMMAND.NC_BOOTH_BUYREFRESH_CMD)
        {
            Write(boothSlot);
            Write(lot);
        }
    }

    public class PROTO_NC_BOOTH_SOMEONEOPEN_CMD : NetworkMessage
    {
        public PROTO_NC_BOOTH_SOMEONEOPEN_CMD(Character owner) : base(NETCOMMAND.NC_BOOTH_SOMEONEOPEN_CMD)
        {
            // The owner's handle, then its camp as MessageWriter.WriteCamp lays it out, then the
            // booth type and the signboard.
            Write((ushort)owner.Handle);
            MessageWriter.WriteCamp(this, owner);
            // A booth type of 0 is sent when the owner has no booth.
            Write(owner.Booth == null ? (byte)0 : (byte)owner.Booth.Type);
            // The signboard is the mini house title; without a mini house all 30 bytes are 0.
            Write(owner.MiniHouse?.Title ?? "", BoothWriter.SignboardLength);
        }
    }

    public class PROTO_NC_BOOTH_SOMEONECLOSE_CMD : NetworkMessage
    {
        public PROTO_NC_BOOTH_SOMEONECLOSE_CMD(Character owner) : base(NETCOMMAND.NC_BOOTH_SOMEONECLOSE_CMD)
        {
            Write((ushort)owner.Handle);
        }
    }

    public class PROTO_NC_BOOTH_SOMEONEINTERIORSTART_CMD : NetworkMessage
    {
        public PROTO_NC_BOOTH_SOMEONEINTERIORSTART_CMD(int handle, string signboard) : base(NETCOMMAND.NC_BOOTH_SOMEONEINTERIORSTART_CMD)
        {
            // Only the low 16 bits of the handle are sent.
            Write((ushort)handle);
            Write(signboard ?? "", BoothWriter.SignboardLength);
        }
    }

    public class PROTO_NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD : NetworkMessage
    {
        public PROTO_NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD(int ownerHandle) : base(NETCOMMAND.NC_BOOTH_SEARCH_BOOTH_CLOSED_CMD)
        {
            Write((ushort)ownerHandle);
        }
    }

    public class PROTO_NC_BOOTH_SEARCH_BOOTH_POSITION_ACK : NetworkMessage
    {
        public PROTO_NC_BOOTH_SEARCH_BOOTH_POSITION_ACK(ushort error, Character owner) : base(NETCOMMAND.NC_BOOTH_SEARCH_BOOTH_POSITION_ACK)
        {
            Write(error);
            // With no owner both coordinates are 0; otherwise each coordinate goes out as an
            // unsigned 32-bit value.
            Write(owner == null ? 0u : (uint)owner.Position.X);
            Write(owner == null ? 0u : (uint)owner.Position.Y);
        }
    }

    public class PROTO_NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK : NetworkMessage
    {
        /// <summary>The booth goods a market search found, each with the handle of the booth's owner.</summary>
        public PROTO_NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK(ushort error, IList<BoothItem> items) : base(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK)
        {
            // A null list sends an empty result, and a longer list is cut to its first 255 goods
            // to fit the count byte.
            var list = items?.Take(255).ToList() ?? new List<BoothItem>();
            Write(error);
            Write((byte)list.Count);
            foreach (var item in list)
            {
                // Each entry starts with the handle of the item's owner, or 0xFFFF when the item
                // or its owner is missing, followed by the same length-prefixed entry the booth
                // answers use.
                Write(item.Item?.Owner == null ? ushort.MaxValue : (ushort)item.Item.Owner.Handle);
                BoothWriter.WriteBoothItem(this, item);
            }
        }
    }
}
