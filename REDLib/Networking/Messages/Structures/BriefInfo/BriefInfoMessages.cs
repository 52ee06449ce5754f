/*
 * Serializes what a client is told about the objects around it. BriefInfoWriter holds the record
 * writers: handles, coordinates (X and Y as uint, then a direction byte), and character, mob,
 * mover, door, drop and abstate records. Each message class passes its command to the
 * NetworkMessage base and then writes its fields, either through these writers or directly, so the
 * order of the Write calls is the wire layout. List messages keep only the first 255 entries and
 * write that count as one byte before them. Several absent references (mount, owner, door mob,
 * skill) are written as 0xFFFF.
 */
using System.Collections.Generic;
using System.Linq;
using REDLib.Extensions;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.Movers;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Skills;

namespace REDLib.Networking.Messages.Structures.BriefInfo
{
    /// <summary>The brief infos of the objects a client sees, as several messages list them.</summary>
    internal static class BriefInfoWriter
    {
        /// <summary>
        /// A null object is written as 0xFFFF. Any other object's handle is truncated to 16 bits,
        /// like every handle in this file.
        /// </summary>
        internal static ushort HandleOf(GameObject obj) => obj == null ? ushort.MaxValue : (ushort)obj.Handle;

        /// <summary>
        /// Shared by the character, mob, mover, door, effect and IN records. Drops and magic fields
        /// write X and Y themselves and have no direction byte.
        /// </summary>
        internal static void WriteCoord(NetworkMessage msg, Position position)
        {
            msg.Write((uint)position.X);
            msg.Write((uint)position.Y);
            // The direction goes through ToDirectionByte, so whatever form D has, it takes one
            // byte on the wire.
            msg.Write(position.D.ToDirectionByte());
        }

        /// <summary>CHARBRIEFINFO: who a character is, where, how it looks and what it wears.</summary>
        internal static void WriteCharacter(NetworkMessage msg, Character character)
        {
            // Field order is handle, 20-byte name, coordinate, state, class, then the shape. The
            // shape repeats the class inside its packed first byte.
            msg.Write((ushort)character.Handle);
            msg.Write(character.Name, Constants.NAME_LENGTH);
            WriteCoord(msg, character.Position);
            msg.Write((byte)character.State);
            msg.Write((byte)character.Class);
            MessageWriter.WriteShape(msg, character);

            // A character without an equipment inventory gets an empty list, so the count is
            // written as 0 and no entries follow.
            var equipment = character.GetInventory(InventoryType.PlayerEquipment)?.Items.ToList() ?? new List<ItemInstance>();
            msg.Write((byte)equipment.Count);
            // Each worn item is written as its slot number, item ID and upgrade level. This is
            // shorter than the full item info that WriteItemInfo writes.
            foreach (var item in equipment)
            {
                msg.Write(item.InventoryNo);
                msg.Write(item.Item.ID);
                msg.Write(item.Upgrades);
            }

            // The camp record comes first, then the mini house title in 21 bytes. The title is an
            // empty string when no mini house is set.
            MessageWriter.WriteCamp(msg, character);
            msg.Write(character.MiniHouse?.Title ?? "", 21);
            msg.Write(character.EmoticonID);
            // Without an active title, both the title type and element are written as 0.
            var title = character.ActiveTitle;
            msg.Write(title == null ? (byte)0 : (byte)title.Title.Type);
            msg.Write(title == null ? (byte)0 : title.ElementNo);
            // This ushort is always written as zero.
            msg.Write((ushort)0);
            // The state bits go after the zero ushort, then the guild number, academy flag, level,
            // 32-byte animation name and mount handle.
            WriteStateBits(msg, character);
            msg.Write((uint)character.GuildNo);
            msg.Write(character.IsAcademyMember);
            msg.Write(character.Level);
            msg.Write(character.AnimationIndx ?? "", 32);
            msg.Write(HandleOf(character.Mount));
        }

        internal static void WriteStateBits(NetworkMessage msg, GameObject obj)
        {
            // A null StateBits array writes a length of 0 and no bytes. The length byte is the
            // array length cast to byte.
            var bits = obj.StateBits ?? new byte[0];
            msg.Write((byte)bits.Length);
            msg.Write(bits);
        }

        /// <summary>PROTO_NC_BRIEFINFO_REGENMOB_CMD: a mob or NPC appearing.</summary>
        internal static void WriteMob(NetworkMessage msg, MobInstance mob)
        {
            // Field order is handle, mob state, mob ID, coordinate, flag, state bits, 32-byte
            // animation name, then the three fixed bytes below.
            msg.Write((ushort)mob.Handle);
            msg.Write((byte)mob.MobState);
            msg.Write(mob.Mob.ID);
            WriteCoord(msg, mob.Position);
            msg.Write((byte)mob.Flag);
            WriteStateBits(msg, mob);
            msg.Write(mob.AnimationIndx ?? "", 32);
            msg.Write((byte)0); // animation level
            msg.Write((byte)0); // kingdom quest team
            msg.Write(true); // show the regen animation
        }

        /// <summary>PROTO_NC_BRIEFINFO_REGENMOVER_CMD: a mount standing on the field.</summary>
        internal static void WriteMover(NetworkMessage msg, MoverInstance mover)
        {
            // The owner handle is 0xFFFF when the mover has no owner. CurrentHP is written as
            // uint.
            msg.Write((ushort)mover.Handle);
            msg.Write(mover.Mover.ID);
            WriteCoord(msg, mover.Position);
            msg.Write(HandleOf(mover.Owner));
            msg.Write(mover.Grade);
            msg.Write((uint)mover.CurrentHP);
        }

        /// <summary>PROTO_NC_BRIEFINFO_BUILDDOOR_CMD's body; the direction is byte 12.</summary>
        internal static void WriteDoor(NetworkMessage msg, Door door)
        {
            // A door without a mob writes mob ID 0xFFFF. A null Block writes 32 zero-filled bytes
            // through the fixed-length string write.
            msg.Write((ushort)door.Handle);
            msg.Write(door.Mob == null ? ushort.MaxValue : door.Mob.ID);
            WriteCoord(msg, door.Position);
            msg.Write(door.IsOpen);
            msg.Write(door.Block ?? "", 32);
            msg.Write(door.Scale);
        }

        /// <summary>A dropped item: its handle, item, place, who dropped it and how it shows.</summary>
        internal static void WriteDrop(NetworkMessage msg, DropItem drop, byte state)
        {
            // The state byte comes from the caller. DROPEDITEM passes its DropState, while
            // ITEMONFIELD works it out per viewer.
            msg.Write((ushort)drop.Handle);
            msg.Write(drop.ItemInstance.Item.ID);
            msg.Write((uint)drop.Position.X);
            msg.Write((uint)drop.Position.Y);
            msg.Write(HandleOf(drop.DroppedBy));
            msg.Write(state);
        }

        /// <summary>
        /// ABSTATEINFO and ABSTATE_CHANGE_LIST both write exactly this body.
        /// </summary>
        internal static void WriteAbStates(NetworkMessage msg, GameObject obj)
        {
            // Entries whose AbState is null are skipped before the 255 cap, so the count byte
            // always matches the records that follow it.
            var abstates = obj.AbStates.Where(a => a.AbState != null).Take(255).ToList();
            msg.Write((ushort)obj.Handle);
            msg.Write((byte)abstates.Count);
            foreach (var abstate in abstates)
                MessageWriter.WriteAbState(msg, abstate);
        }
    }

    public class PROTO_NC_BRIEFINFO_IN_CMD : NetworkMessage
    {
        /// <summary>An object coming into sight: its handle, kind and place.</summary>
        public PROTO_NC_BRIEFINFO_IN_CMD(GameObject obj) : base(NETCOMMAND.NC_BRIEFINFO_IN_CMD)
        {
            // Only the handle, the object type as one byte and the coordinate are sent.
            Write((ushort)obj.Handle);
            Write((byte)obj.Type);
            BriefInfoWriter.WriteCoord(this, obj.Position);
        }
    }

    public class PROTO_NC_BRIEFINFO_ACK : NetworkMessage
    {
        /// <summary>Where a moving object is heading and since when.</summary>
        public PROTO_NC_BRIEFINFO_ACK(int handle, PacketVariant variant, Movement movement) : base(NETCOMMAND.NC_BRIEFINFO_ACK)
        {
            // A null movement or destination writes position 0,0. A null movement also writes a
            // base time of 0.
            Write((ushort)handle);
            Write((byte)variant);
            Write((uint)(movement?.Destination?.X ?? 0));
            Write((uint)(movement?.Destination?.Y ?? 0));
            Write(movement?.BaseTime ?? 0);
        }
    }

    public class PROTO_NC_BRIEFINFO_LEVELCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_LEVELCHANGE_CMD(MobInstance mob) : base(NETCOMMAND.NC_BRIEFINFO_LEVELCHANGE_CMD)
        {
            // The level goes right after the handle.
            Write((ushort)mob.Handle);
            Write(mob.Level);
        }
    }

    public class PROTO_NC_BRIEFINFO_ABSTATEINFO_CMD : NetworkMessage
    {
        /// <summary>
        /// Writes the object's handle, a count byte and up to 255 ABSTATE_INFORMATION records.
        /// </summary>
        public PROTO_NC_BRIEFINFO_ABSTATEINFO_CMD(GameObject obj) : base(NETCOMMAND.NC_BRIEFINFO_ABSTATEINFO_CMD)
        {
            BriefInfoWriter.WriteAbStates(this, obj);
        }
    }

    public class PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD : NetworkMessage
    {
        /// <summary>
        /// Same layout as ABSTATEINFO.
        /// </summary>
        public PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD(GameObject obj) : base(NETCOMMAND.NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD)
        {
            BriefInfoWriter.WriteAbStates(this, obj);
        }
    }

    public class PROTO_NC_BRIEFINFO_BRIEFINFODELETE_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_BRIEFINFODELETE_CMD(GameObject obj) : base(NETCOMMAND.NC_BRIEFINFO_BRIEFINFODELETE_CMD)
        {
            // Only the handle of the object that leaves sight is sent.
            Write((ushort)obj.Handle);
        }
    }

    public class PROTO_NC_BRIEFINFO_LOGINCHARACTER_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_LOGINCHARACTER_CMD(Character character) : base(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD)
        {
            // A single character record, with no count byte in front of it.
            BriefInfoWriter.WriteCharacter(this, character);
        }
    }

    public class PROTO_NC_BRIEFINFO_CHARACTER_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_CHARACTER_CMD(IList<Character> characters) : base(NETCOMMAND.NC_BRIEFINFO_CHARACTER_CMD)
        {
            // Characters after the first 255 are dropped, so the count fits its byte.
            var list = characters.Take(255).ToList();
            Write((byte)list.Count);
            foreach (var character in list)
                BriefInfoWriter.WriteCharacter(this, character);
        }
    }

    public class PROTO_NC_BRIEFINFO_REGENMOB_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_REGENMOB_CMD(MobInstance mob) : base(NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD)
        {
            BriefInfoWriter.WriteMob(this, mob);
        }
    }

    public class PROTO_NC_BRIEFINFO_MOB_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_MOB_CMD(IList<MobInstance> mobs) : base(NETCOMMAND.NC_BRIEFINFO_MOB_CMD)
        {
            // Same pattern as the character list. The count byte is followed by up to 255 REGENMOB
            // records.
            var list = mobs.Take(255).ToList();
            Write((byte)list.Count);
            foreach (var mob in list)
                BriefInfoWriter.WriteMob(this, mob);
        }
    }

    public class PROTO_NC_BRIEFINFO_REGENMOVER_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_REGENMOVER_CMD(MoverInstance mover) : base(NETCOMMAND.NC_BRIEFINFO_REGENMOVER_CMD)
        {
            BriefInfoWriter.WriteMover(this, mover);
        }
    }

    public class PROTO_NC_BRIEFINFO_MOVER_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_MOVER_CMD(IList<MoverInstance> movers) : base(NETCOMMAND.NC_BRIEFINFO_MOVER_CMD)
        {
            // Up to 255 mover records, each in the REGENMOVER layout.
            var list = movers.Take(255).ToList();
            Write((byte)list.Count);
            foreach (var mover in list)
                BriefInfoWriter.WriteMover(this, mover);
        }
    }

    public class PROTO_NC_BRIEFINFO_DOOR_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_DOOR_CMD(IList<Door> doors) : base(NETCOMMAND.NC_BRIEFINFO_DOOR_CMD)
        {
            // Up to 255 door records, each written by WriteDoor.
            var list = doors.Take(255).ToList();
            Write((byte)list.Count);
            foreach (var door in list)
                BriefInfoWriter.WriteDoor(this, door);
        }
    }

    public class PROTO_NC_BRIEFINFO_DROPEDITEM_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_DROPEDITEM_CMD(DropItem drop, DropState state) : base(NETCOMMAND.NC_BRIEFINFO_DROPEDITEM_CMD)
        {
            // The caller chooses the state, which is written as one byte.
            BriefInfoWriter.WriteDrop(this, drop, (byte)state);
        }
    }

    public class PROTO_NC_BRIEFINFO_ITEMONFIELD_CMD : NetworkMessage
    {
        /// <summary>The drops a character sees, each shown as lootable by it or not.</summary>
        public PROTO_NC_BRIEFINFO_ITEMONFIELD_CMD(IList<DropItem> drops, Character viewer) : base(NETCOMMAND.NC_BRIEFINFO_ITEMONFIELD_CMD)
        {
            var list = drops.Take(255).ToList();
            Write((byte)list.Count);
            foreach (var drop in list)
            {
                // Parsed as IsLootable || (CanLoot?.Contains(...) == true), so a null CanLoot
                // counts as not listed. For example, with IsLootable false and CanLoot holding 12,
                // viewer 12 sees Looting and viewer 7 sees Dropped.
                var state = drop.IsLootable || drop.CanLoot?.Contains(viewer.CharNo) == true ? DropState.Looting : DropState.Dropped;
                BriefInfoWriter.WriteDrop(this, drop, (byte)state);
            }
        }
    }

    public class PROTO_NC_BRIEFINFO_UNEQUIP_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_UNEQUIP_CMD(Character character, byte slot) : base(NETCOMMAND.NC_BRIEFINFO_UNEQUIP_CMD)
        {
            // The handle of the character whose equipment changed, then the slot byte it was
            // given.
            Write((ushort)character.Handle);
            Write(slot);
        }
    }

    public class PROTO_NC_BRIEFINFO_EFFECTBLAST_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_EFFECTBLAST_CMD(Effect effect) : base(NETCOMMAND.NC_BRIEFINFO_EFFECTBLAST_CMD)
        {
            // The effect name is written as 32 bytes, empty when null. Scale and _Detach follow
            // the coordinate.
            Write((ushort)effect.Handle);
            Write(effect.Name ?? "", 32);
            BriefInfoWriter.WriteCoord(this, effect.Position);
            Write(effect.Scale);
            Write(effect._Detach);
        }
    }

    public class PROTO_NC_BRIEFINFO_MAGICFIELDSPREAD_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_MAGICFIELDSPREAD_CMD(GameObject caster, MagicField field) : base(NETCOMMAND.NC_BRIEFINFO_MAGICFIELDSPREAD_CMD)
        {
            // The field handle comes before the caster handle. A field without a skill writes
            // skill ID 0xFFFF.
            Write((ushort)field.Handle);
            Write((ushort)caster.Handle);
            Write(field.Skill == null ? ushort.MaxValue : field.Skill.ActiveSkill.ID);
            // Like drops, the magic field has no direction byte after X and Y.
            Write((uint)field.Position.X);
            Write((uint)field.Position.Y);
            // A negative KeepTime is clamped to 0 before the uint cast, so it cannot wrap to a
            // large value.
            Write((uint)System.Math.Max(0, field.KeepTime));
        }
    }

    public class PROTO_NC_LOG_GAME_DATA_TYPE_5 : NetworkMessage
    {
        /// <summary>A game log record of one item id with a value (an item dropped).</summary>
        public PROTO_NC_LOG_GAME_DATA_TYPE_5(GameLogType type, int charNo, int itemID, int value) : base(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_5)
        {
            // The log type, character number, item ID and value are written as ints in that order.
            Write((int)type);
            Write(charNo);
            Write(itemID);
            Write(value);
        }
    }
}
