using System;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.NPC;
using REDLib.Networking.Messages.Structures.Trade;

namespace REDLib.Networking.Messages.Structures.Menu
{
    /// <summary>
    /// Shows a server menu: the title (128 bytes), its priority, the NPC it belongs to (handle and location), the range
    /// the owner must stay within, then each reply as its index and its text (32 bytes).
    /// </summary>
    public class PROTO_NC_MENU_SERVERMENU_REQ : NetworkMessage
    {
        public PROTO_NC_MENU_SERVERMENU_REQ() : base(NETCOMMAND.NC_MENU_SERVERMENU_REQ) { }

        public PROTO_NC_MENU_SERVERMENU_REQ(Request request) : this()
        {
            Write(request.Title, 128);
            // The priority is always sent as 0.
            Write((byte)0);

            // The handle and location are those of the NPC when there is one.
            if (request.Target is NPCInstance npc)
            {
                Write((ushort)npc.Handle);
                Write((int)npc.Position.X);
                Write((int)npc.Position.Y);
            }
            else
            {
                // Without an NPC, 65535 stands in place of a handle, and the owner's own position
                // is sent instead.
                Write(ushort.MaxValue);
                Write((int)request.Owner.Position.X);
                Write((int)request.Owner.Position.Y);
            }

            Write(request.Range);

            // The count is a single byte, so at most 255 replies are sent and any beyond that are
            // dropped. Capping here also keeps every index within a byte.
            var count = Math.Min(request.Replies.Length, byte.MaxValue);
            Write((byte)count);
            for (var i = 0; i < count; i++)
            {
                Write((byte)i);
                Write(request.Replies[i], 32);
            }
        }
    }

    /// <summary>
    /// Has no body; the command alone is the message.
    /// </summary>
    public class PROTO_NC_MENU_GUILDMENUOPEN_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_GUILDMENUOPEN_CMD() : base(NETCOMMAND.NC_MENU_GUILDMENUOPEN_CMD) { }
    }

    /// <summary>
    /// Has no body; the command alone is the message.
    /// </summary>
    public class PROTO_NC_MENU_RANDOMOPTION_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_RANDOMOPTION_CMD() : base(NETCOMMAND.NC_MENU_RANDOMOPTION_CMD) { }
    }

    /// <summary>
    /// Opens one page of the account storage: the number of items on it, the account's money, the page, then each item
    /// as its data size, its cell (storage type in the high 6 bits, slot in the low 10) and its ID and lot.
    /// </summary>
    public class PROTO_NC_MENU_OPENSTORAGE_CMD : NetworkMessage
    {
        /// <summary>
        /// Converts a page number into its slot range.
        /// </summary>
        public const int SlotsPerPage = 36;

        public PROTO_NC_MENU_OPENSTORAGE_CMD() : base(NETCOMMAND.NC_MENU_OPENSTORAGE_CMD) { }

        public PROTO_NC_MENU_OPENSTORAGE_CMD(Character character, ushort page) : this()
        {
            // Page 2 covers slots 72 to 107; page 0 covers 0 to 35.
            int first = page * SlotsPerPage, last = first + SlotsPerPage - 1;
            var items = character.GetInventory(InventoryType.Account).Items.FindAll(item => item.InventoryNo >= first && item.InventoryNo <= last);

            // The item count is sent as a single byte.
            Write((byte)items.Count);
            Write((ulong)character.UserCen);
            Write((byte)page);

            // Each item carries the account inventory type as its storage type in the cell.
            foreach (var item in items)
                ItemPacket.WriteWithCell(this, item, (int)InventoryType.Account);
        }
    }

    /// <summary>The soul stone shop: the price of one HP stone and of one SP stone for the character.</summary>
    public class PROTO_NC_MENU_SHOPOPENSOULSTONE_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_SHOPOPENSOULSTONE_CMD() : base(NETCOMMAND.NC_MENU_SHOPOPENSOULSTONE_CMD) { }

        public PROTO_NC_MENU_SHOPOPENSOULSTONE_CMD(Character character) : this()
        {
            Write(character.Parameters.HPStonePrice);
            Write(character.Parameters.SPStonePrice);
        }
    }

    /// <summary>The body of a shop table: the NPC's handle, the number of items, then each item's slot and ID.</summary>
    internal static class ShopTable
    {
        public static void Write(NetworkMessage message, NPCInstance npc)
        {
            // Only the low 16 bits of the handle are sent; the item count is 2 bytes.
            message.Write((ushort)npc.Handle);
            message.Write((ushort)npc.ShopItems.Count);
            foreach (var menuItem in npc.ShopItems)
            {
                message.Write(menuItem.InventoryNo);
                message.Write(menuItem.ID);
            }
        }
    }

    /// <summary>
    /// Item, weapon and skill shop tables share the same body; only the command differs.
    /// </summary>
    public class PROTO_NC_MENU_SHOPOPENTABLE_ITEM_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_SHOPOPENTABLE_ITEM_CMD() : base(NETCOMMAND.NC_MENU_SHOPOPENTABLE_ITEM_CMD) { }

        public PROTO_NC_MENU_SHOPOPENTABLE_ITEM_CMD(NPCInstance npc) : this()
        {
            ShopTable.Write(this, npc);
        }
    }

    public class PROTO_NC_MENU_SHOPOPENTABLE_WEAPON_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_SHOPOPENTABLE_WEAPON_CMD() : base(NETCOMMAND.NC_MENU_SHOPOPENTABLE_WEAPON_CMD) { }

        public PROTO_NC_MENU_SHOPOPENTABLE_WEAPON_CMD(NPCInstance npc) : this()
        {
            ShopTable.Write(this, npc);
        }
    }

    public class PROTO_NC_MENU_SHOPOPENTABLE_SKILL_CMD : NetworkMessage
    {
        public PROTO_NC_MENU_SHOPOPENTABLE_SKILL_CMD() : base(NETCOMMAND.NC_MENU_SHOPOPENTABLE_SKILL_CMD) { }

        public PROTO_NC_MENU_SHOPOPENTABLE_SKILL_CMD(NPCInstance npc) : this()
        {
            ShopTable.Write(this, npc);
        }
    }
}
