/*
 * Builds character money, guild and academy messages. It also builds the guild storage listing,
 * which reuses the item packet writer for each stored item.
 */
using System.Linq;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Item;

namespace REDLib.Networking.Messages.Structures.Characters
{
    public class PROTO_NC_CHAR_CENCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CENCHANGE_CMD(long cen) : base(NETCOMMAND.NC_CHAR_CENCHANGE_CMD)
        {
            // A negative amount is clamped to 0 before the ulong cast, so -5 is sent as 0 rather
            // than a wrapped huge value.
            Write((ulong)System.Math.Max(0, cen));
        }
    }

    public class PROTO_NC_CHAR_SOMEONEGUILDCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_SOMEONEGUILDCHANGE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_SOMEONEGUILDCHANGE_CMD)
        {
            Write((ushort)character.Handle);
            Write((uint)character.GuildNo);
        }
    }

    public class PROTO_NC_CHAR_SOMEONEGUILDACADEMYCHANGE_CMD : NetworkMessage
    {
        /// <summary>The academy a character belongs to, known by its guild's number (0 for none).</summary>
        public PROTO_NC_CHAR_SOMEONEGUILDACADEMYCHANGE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_SOMEONEGUILDACADEMYCHANGE_CMD)
        {
            Write((ushort)character.Handle);
            // A character in a guild that is not an academy member still sends 0.
            Write(character.IsAcademyMember ? (uint)character.GuildNo : 0u);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_ACK : NetworkMessage
    {
        /// <summary>The guild storage's money and items.</summary>
        public PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_ACK(Character character) : base(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_ACK)
        {
            // No guild means money 0. Negative money is clamped to 0 as in CENCHANGE.
            Write((ulong)System.Math.Max(0, character.Guild?.Money ?? 0));
            // A missing guild inventory writes count 0 and no items. Otherwise at most the first
            // 255 items are sent as item packets.
            var items = character.GetInventory(InventoryType.Guild)?.Items.Take(255).ToList();
            Write((byte)(items?.Count ?? 0));
            if (items == null)
                return;
            foreach (var item in items)
                MessageWriter.WriteItemPacket(this, item);
        }
    }
}
