/*
 * Builds the outgoing packets for actions, gathering, chat, emoticons, tents, swings and skill
 * bashes, a character's login data, stat points and cen rewards. Each class is a NetworkMessage
 * whose constructor passes its NETCOMMAND to the writing base constructor and then appends its
 * fields. The order and width of the Write calls are the packet layout the receiver reads, so
 * swapping two calls or changing a cast changes the packet. A caller builds one of these and hands
 * it to Send or SendLocal; GetBody then puts the two command bytes, low byte first, in front of
 * the payload. Several constructors leave shared blocks to MessageWriter helpers.
 */
using System.Collections.Generic;
using System.Linq;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Quests;
using REDLib.Skills;

namespace REDLib.Networking.Messages.Structures.Action
{
    public class PROTO_NC_ACT_ANIMATION_START_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_ANIMATION_START_CMD(int handle, string animationIndx) : base(NETCOMMAND.NC_ACT_ANIMATION_START_CMD)
        {
            // The (ushort) cast keeps only the low 16 bits of the handle, so a handle of 70000
            // goes out as 4464; every handle cast to ushort in this file behaves the same way.
            Write((ushort)handle);
            // Write(string, int) UTF-8 encodes the name, cuts it at 32 bytes and pads the rest
            // with zeros, and a null name gives 32 zero bytes, so this payload is always 34 bytes.
            Write(animationIndx, 32);
        }
    }

    public class PROTO_NC_ACT_ANIMATION_STOP_CMD : NetworkMessage
    {
        /// <summary>
        /// Same 34-byte layout as the start command; only the command differs.
        /// </summary>
        public PROTO_NC_ACT_ANIMATION_STOP_CMD(int handle, string animationIndx) : base(NETCOMMAND.NC_ACT_ANIMATION_STOP_CMD)
        {
            Write((ushort)handle);
            Write(animationIndx, 32);
        }
    }

    public class PROTO_NC_ACT_CANCELCASTBAR : NetworkMessage
    {
        /// <summary>
        /// No payload at all: GetBody returns just the two command bytes.
        /// </summary>
        public PROTO_NC_ACT_CANCELCASTBAR() : base(NETCOMMAND.NC_ACT_CANCELCASTBAR) { }
    }

    public class PROTO_NC_ACT_CREATECASTBAR : NetworkMessage
    {
        public PROTO_NC_ACT_CREATECASTBAR(ushort castTime) : base(NETCOMMAND.NC_ACT_CREATECASTBAR)
        {
            // The cast time is the whole payload, as 2 bytes, so it can be at most 65535.
            Write(castTime);
        }
    }

    public class PROTO_NC_ACT_FOLDTENT_ACK : NetworkMessage
    {
        public PROTO_NC_ACT_FOLDTENT_ACK(ushort error) : base(NETCOMMAND.NC_ACT_FOLDTENT_ACK)
        {
            // The 2-byte error code is the whole payload; the pitch ack below has the same shape.
            Write(error);
        }
    }

    public class PROTO_NC_ACT_PITCHTENT_ACK : NetworkMessage
    {
        public PROTO_NC_ACT_PITCHTENT_ACK(ushort error) : base(NETCOMMAND.NC_ACT_PITCHTENT_ACK)
        {
            Write(error);
        }
    }

    public class PROTO_NC_ACT_GATHERSTART_ACK : NetworkMessage
    {
        public PROTO_NC_ACT_GATHERSTART_ACK(ushort gatherTime, int objHandle, ushort error) : base(NETCOMMAND.NC_ACT_GATHERSTART_ACK)
        {
            // The order is time, object handle, error, while the complete ack below puts the error
            // first; each order must match what the receiver reads.
            Write(gatherTime);
            Write((ushort)objHandle);
            Write(error);
        }
    }

    public class PROTO_NC_ACT_GATHERCOMPLETE_ACK : NetworkMessage
    {
        public PROTO_NC_ACT_GATHERCOMPLETE_ACK(ushort error, int objHandle) : base(NETCOMMAND.NC_ACT_GATHERCOMPLETE_ACK)
        {
            Write(error);
            Write((ushort)objHandle);
        }
    }

    public class PROTO_NC_ACT_SOMEONEGATHERSTART_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEGATHERSTART_CMD(int handle, int objHandle, ushort gatherTime) : base(NETCOMMAND.NC_ACT_SOMEONEGATHERSTART_CMD)
        {
            // Broadcast form for other players: the gatherer's handle comes first, then the object
            // handle and the time, 2 bytes each and 6 bytes in all.
            Write((ushort)handle);
            Write((ushort)objHandle);
            Write(gatherTime);
        }
    }

    public class PROTO_NC_ACT_SOMEONEGATHERCANCEL_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEGATHERCANCEL_CMD(int handle, int objHandle) : base(NETCOMMAND.NC_ACT_SOMEONEGATHERCANCEL_CMD)
        {
            // The cancel and complete commands share this 4-byte layout of gatherer handle, then
            // object handle.
            Write((ushort)handle);
            Write((ushort)objHandle);
        }
    }

    public class PROTO_NC_ACT_SOMEONEGATHERCOMPLETE_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEGATHERCOMPLETE_CMD(int handle, int objHandle) : base(NETCOMMAND.NC_ACT_SOMEONEGATHERCOMPLETE_CMD)
        {
            Write((ushort)handle);
            Write((ushort)objHandle);
        }
    }

    public class PROTO_NC_ACT_MOVEFAIL_CMD : NetworkMessage
    {
        /// <summary>Puts the client back where the server has it.</summary>
        public PROTO_NC_ACT_MOVEFAIL_CMD(Position position) : base(NETCOMMAND.NC_ACT_MOVEFAIL_CMD)
        {
            // Each coordinate is cast to uint and written as 4 bytes, X before Y.
            Write((uint)position.X);
            Write((uint)position.Y);
        }
    }

    public class PROTO_NC_ACT_MOVESPEED_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_MOVESPEED_CMD(ushort walkSpeed, ushort runSpeed) : base(NETCOMMAND.NC_ACT_MOVESPEED_CMD)
        {
            // Walk speed, then run speed, 2 bytes each.
            Write(walkSpeed);
            Write(runSpeed);
        }
    }

    public class PROTO_NC_ACT_NOTICE_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_NOTICE_CMD(string notice) : base(NETCOMMAND.NC_ACT_NOTICE_CMD)
        {
            // The text goes through MessageWriter.WriteText, so its framing is set there, not
            // here.
            MessageWriter.WriteText(this, notice);
        }
    }

    public class PROTO_NC_ACT_NPCMENUOPEN_REQ : NetworkMessage
    {
        public PROTO_NC_ACT_NPCMENUOPEN_REQ(NPCInstance npc) : base(NETCOMMAND.NC_ACT_NPCMENUOPEN_REQ)
        {
            // Only the mob ID is written; its width comes from the Write overload that the ID's
            // type selects.
            Write(npc.Mob.ID);
        }
    }

    public class PROTO_NC_ACT_SOMEONECHAT_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONECHAT_CMD(GameObject speaker, byte itemLinkDataCount, byte length, byte fontColor, byte balloonColor, string content, byte[] itemContent = null)
            : base(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD)
        {
            // The header is item-link count, speaker handle, content length, a zero byte, font
            // color and balloon color, then the content at the given length. The length is a
            // separate argument from the content, so the caller must keep the two consistent.
            Write(itemLinkDataCount);
            Write((ushort)speaker.Handle);
            Write(length);
            // A single zero byte sits between the length and the colors.
            Write((byte)0);
            Write(fontColor);
            Write(balloonColor);
            MessageWriter.WriteFixed(this, content, length);
            // Item-link bytes are appended unchanged; a null array leaves them off, so the payload
            // ends after the content.
            if (itemContent != null)
                Write(itemContent);
        }
    }

    public class PROTO_NC_ACT_SOMEONESHOUT_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONESHOUT_CMD(Character speaker, byte itemLinkDataCount, byte length, string content, byte[] itemContent = null)
            : base(NETCOMMAND.NC_ACT_SOMEONESHOUT_CMD)
        {
            // Like the chat command, but the speaker is sent by name, not by handle. The name
            // fills exactly Constants.NAME_LENGTH bytes, and here the zero byte comes before the
            // length instead of after it.
            Write(itemLinkDataCount);
            Write(speaker.Name, Constants.NAME_LENGTH);
            Write((byte)0);
            Write(length);
            MessageWriter.WriteFixed(this, content, length);
            if (itemContent != null)
                Write(itemContent);
        }
    }

    public class PROTO_NC_ACT_SOMEONEEMOTICON_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEEMOTICON_CMD(Character character, byte emoticonID) : base(NETCOMMAND.NC_ACT_SOMEONEEMOTICON_CMD)
        {
            // Handle, then the emoticon ID as one byte.
            Write((ushort)character.Handle);
            Write(emoticonID);
        }
    }

    public class PROTO_NC_ACT_SOMEONEEMOTICONSTOP_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEEMOTICONSTOP_CMD(Character character, byte emoticonID, ushort emoticonFrame) : base(NETCOMMAND.NC_ACT_SOMEONEEMOTICONSTOP_CMD)
        {
            Write((ushort)character.Handle);
            Write(emoticonID);
            // The stop command adds the 2-byte frame after the handle and emoticon ID.
            Write(emoticonFrame);
        }
    }

    public class PROTO_NC_ACT_SOMEONEPITCHTENT_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEPITCHTENT_CMD(Character character) : base(NETCOMMAND.NC_ACT_SOMEONEPITCHTENT_CMD)
        {
            Write((ushort)character.Handle);
            // After the handle, MessageWriter.WriteCamp writes the rest of the packet from the
            // character.
            MessageWriter.WriteCamp(this, character);
        }
    }

    public class PROTO_NC_ACT_SOMEONEFOLDTENT_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONEFOLDTENT_CMD(Character character) : base(NETCOMMAND.NC_ACT_SOMEONEFOLDTENT_CMD)
        {
            // Only the handle is sent; the ride-off command below has the same 2-byte payload.
            Write((ushort)character.Handle);
        }
    }

    public class PROTO_NC_ACT_SOMEONERIDE_OFF_CMD : NetworkMessage
    {
        public PROTO_NC_ACT_SOMEONERIDE_OFF_CMD(Character character) : base(NETCOMMAND.NC_ACT_SOMEONERIDE_OFF_CMD)
        {
            Write((ushort)character.Handle);
        }
    }

    public class PROTO_NC_BAT_CEASE_FIRE_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_CEASE_FIRE_CMD(GameObject obj) : base(NETCOMMAND.NC_BAT_CEASE_FIRE_CMD)
        {
            // Only the object's handle is sent.
            Write((ushort)obj.Handle);
        }
    }

    public class PROTO_NC_BAT_SKILLBASH_CAST_FAIL_ACK : NetworkMessage
    {
        public PROTO_NC_BAT_SKILLBASH_CAST_FAIL_ACK(ushort error) : base(NETCOMMAND.NC_BAT_SKILLBASH_CAST_FAIL_ACK)
        {
            // A failure carries the 2-byte error; the success ack below has no payload.
            Write(error);
        }
    }

    public class PROTO_NC_BAT_SKILLBASH_CAST_SUC_ACK : NetworkMessage
    {
        public PROTO_NC_BAT_SKILLBASH_CAST_SUC_ACK() : base(NETCOMMAND.NC_BAT_SKILLBASH_CAST_SUC_ACK) { }
    }

    public class PROTO_NC_BAT_SKILLBASH_HIT_OBJ_START_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SKILLBASH_HIT_OBJ_START_CMD(ActiveSkillInstance skill, GameObject target, ushort skillIndex)
            : base(NETCOMMAND.NC_BAT_SKILLBASH_HIT_OBJ_START_CMD)
        {
            // Skill ID, then the target handle, then the caller's skill index.
            Write(skill.ActiveSkill.ID);
            Write((ushort)target.Handle);
            Write(skillIndex);
        }
    }

    public class PROTO_NC_BAT_SOMEONESKILLBASH_HIT_OBJ_START_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SOMEONESKILLBASH_HIT_OBJ_START_CMD(GameObject caster, ActiveSkillInstance skill, GameObject target, ushort skillIndex)
            : base(NETCOMMAND.NC_BAT_SOMEONESKILLBASH_HIT_OBJ_START_CMD)
        {
            // Broadcast form: the caster's handle is placed in front of the same fields as the
            // object-target command above.
            Write((ushort)caster.Handle);
            Write(skill.ActiveSkill.ID);
            Write((ushort)target.Handle);
            Write(skillIndex);
        }
    }

    public class PROTO_NC_BAT_SKILLBASH_HIT_FLD_START_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SKILLBASH_HIT_FLD_START_CMD(ActiveSkillInstance skill, Vector2 targetLocation, ushort skillIndex)
            : base(NETCOMMAND.NC_BAT_SKILLBASH_HIT_FLD_START_CMD)
        {
            Write(skill.ActiveSkill.ID);
            // For a field target, X and Y, each cast to uint, take the place of the target handle,
            // so the skill index follows 8 bytes of coordinates.
            Write((uint)targetLocation.X);
            Write((uint)targetLocation.Y);
            Write(skillIndex);
        }
    }

    public class PROTO_NC_BAT_SOMEONESKILLBASH_HIT_FLD_START_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SOMEONESKILLBASH_HIT_FLD_START_CMD(GameObject caster, ActiveSkillInstance skill, Vector2 targetLocation, ushort skillIndex)
            : base(NETCOMMAND.NC_BAT_SOMEONESKILLBASH_HIT_FLD_START_CMD)
        {
            // Broadcast form of the field command, with the caster handle in front.
            Write((ushort)caster.Handle);
            Write(skill.ActiveSkill.ID);
            Write((uint)targetLocation.X);
            Write((uint)targetLocation.Y);
            Write(skillIndex);
        }
    }

    public class PROTO_NC_BAT_SKILLBASH_HIT_BLAST_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SKILLBASH_HIT_BLAST_CMD(GameObject caster, ActiveSkillInstance skill, ushort skillIndex)
            : base(NETCOMMAND.NC_BAT_SKILLBASH_HIT_BLAST_CMD)
        {
            // Unlike the other bash commands, the skill index comes first here, then the caster
            // handle and the skill ID.
            Write(skillIndex);
            Write((ushort)caster.Handle);
            Write(skill.ActiveSkill.ID);
        }
    }

    public class PROTO_NC_BAT_SWING_START_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SWING_START_CMD(GameObject attacker, GameObject defender, byte actionCode, ushort attackSpeed, byte damageIndex, byte attackSequence)
            : base(NETCOMMAND.NC_BAT_SWING_START_CMD)
        {
            // Fields follow the parameter order: attacker, defender, action code, speed, damage
            // index, attack sequence.
            Write((ushort)attacker.Handle);
            Write((ushort)defender.Handle);
            Write(actionCode);
            Write(attackSpeed);
            Write(damageIndex);
            Write(attackSequence);
        }
    }

    public class PROTO_NC_BAT_SWING_DAMAGE_CMD : NetworkMessage
    {
        /// <summary>
        /// Passes its own command to the protected constructor; the someone-swing variant below
        /// passes another command, so both packets share one layout.
        /// </summary>
        public PROTO_NC_BAT_SWING_DAMAGE_CMD(GameObject attacker, GameObject defender, ushort damage, ushort hpChangeOrder, byte attackSequence, ushort flags)
            : this(NETCOMMAND.NC_BAT_SWING_DAMAGE_CMD, attacker, defender, damage, hpChangeOrder, attackSequence, flags) { }

        protected PROTO_NC_BAT_SWING_DAMAGE_CMD(NETCOMMAND command, GameObject attacker, GameObject defender, ushort damage, ushort hpChangeOrder, byte attackSequence, ushort flags)
            : base(command)
        {
            Write((ushort)attacker.Handle);
            Write((ushort)defender.Handle);
            // Flags are written before damage, even though the parameters list damage first.
            Write(flags);
            Write(damage);
            // Remaining HP is the defender's current HP minus this damage, floored at zero, so 30
            // HP hit for 50 sends 0. The defender's stored HP is only read here.
            Write((uint)System.Math.Max(defender.Stats.CurrentHP - damage, 0));
            Write(hpChangeOrder);
            Write(attackSequence);
        }
    }

    public class PROTO_NC_BAT_SOMEONESWING_DAMAGE_CMD : PROTO_NC_BAT_SWING_DAMAGE_CMD
    {
        /// <summary>
        /// Same payload as the swing damage command; only the command differs.
        /// </summary>
        public PROTO_NC_BAT_SOMEONESWING_DAMAGE_CMD(GameObject attacker, GameObject defender, ushort damage, ushort hpChangeOrder, byte attackSequence, ushort flags)
            : base(NETCOMMAND.NC_BAT_SOMEONESWING_DAMAGE_CMD, attacker, defender, damage, hpChangeOrder, attackSequence, flags) { }
    }

    public class PROTO_NC_CHAR_LOGINFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_CHAR_LOGINFAIL_ACK(CharLoginFailedErrorCode error) : base(NETCOMMAND.NC_CHAR_LOGINFAIL_ACK)
        {
            // The error enum is sent as 2 bytes.
            Write((ushort)error);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_BASE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_BASE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_BASE_CMD)
        {
            // The character's base record in one fixed sequence. Each value is cast to the width
            // the layout uses: for example, EXP and cen go out as 8 bytes each, and HP, SP and LP
            // as 4 bytes each.
            Write((uint)character.CharNo);
            // The name fills exactly Constants.NAME_LENGTH bytes, cut or zero-padded.
            Write(character.Name, Constants.NAME_LENGTH);
            Write(character.Slot);
            Write(character.Level);
            Write((ulong)character.Stats.CurrentEXP);
            Write((ushort)0); // power stones
            Write((ushort)0); // guard stones
            Write((ushort)character.Stats.CurrentHPStones);
            Write((ushort)character.Stats.CurrentSPStones);
            Write((uint)character.Stats.CurrentHP);
            Write((uint)character.Stats.CurrentSP);
            Write((uint)character.Stats.CurrentLP);
            Write((uint)character.Fame);
            Write((ulong)character.Cen);
            // The map name fills exactly Constants.IDENTIFIER_LENGTH bytes, cut or zero-padded.
            Write(character.MapIndx, Constants.IDENTIFIER_LENGTH);
            Write((uint)character.Position.X);
            Write((uint)character.Position.Y);
            // Each free stat is cast to a single byte, so only its low 8 bits are sent: 300 would
            // go out as 44.
            Write((byte)character.Stats.FreeSTR);
            Write((byte)character.Stats.FreeEND);
            Write((byte)character.Stats.FreeDEX);
            Write((byte)character.Stats.FreeINT);
            Write((byte)character.Stats.FreeSPR);
            // FreeStatPoints, and below it PrisonMins and AdminLevel, have no cast, so the Write
            // overload their types select sets their widths.
            Write(character.FreeStatPoints);
            Write((byte)0); // pk yellow time
            Write((uint)character.Stats.KillPoints);
            Write(character.PrisonMins);
            Write(character.AdminLevel);
            Write(0u); // flags
        }
    }

    public class PROTO_NC_CHAR_CLIENT_SHAPE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_SHAPE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_SHAPE_CMD)
        {
            MessageWriter.WriteShape(this, character);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_QUEST_DOING_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_QUEST_DOING_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_QUEST_DOING_CMD)
        {
            // Only quests in progress are sent: done, read, available and given-up ones are left
            // out. At most 255 are taken so the count fits its single byte.
            var quests = character.Quests.Where(q => q.Status != QuestStatus.DONE && q.Status != QuestStatus.READ
                && q.Status != QuestStatus.AVAILABLE && q.Status != QuestStatus.GIVEN_UP).Take(255).ToList();

            Write((uint)character.CharNo);
            Write(true); // clear the client's list first
            Write((byte)quests.Count);
            foreach (var quest in quests)
            {
                Write(quest.Quest.ID);
                Write((byte)quest.Status);
                Write(quest.StartTime);
                Write(quest.EndTime);
                Write((uint)quest.RepeatCount);
                Write(quest.Step);
                // The mob counts always take MaxNPCMobs bytes: a null or shorter array is
                // zero-padded and a longer one is cut, so every quest entry has the same size.
                var counts = new byte[QuestEndCondition.MaxNPCMobs];
                if (quest.NPCMobCount != null)
                    System.Array.Copy(quest.NPCMobCount, counts, System.Math.Min(QuestEndCondition.MaxNPCMobs, quest.NPCMobCount.Length));
                Write(counts);
                Write(quest.RunningTime);
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_QUEST_DONE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_QUEST_DONE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_QUEST_DONE_CMD)
        {
            // Only done quests are listed. The count is written three times, twice as ushort and
            // once as short, then a 4-byte zero from Write(int), and then the ID and end-time
            // pairs.
            var quests = character.Quests.Where(q => q.Status == QuestStatus.DONE).ToList();

            Write((uint)character.CharNo);
            Write((ushort)quests.Count);
            Write((ushort)quests.Count);
            Write((short)quests.Count);
            Write(0);
            foreach (var quest in quests)
            {
                Write(quest.Quest.ID);
                Write(quest.EndTime);
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_QUEST_READ_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_QUEST_READ_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_QUEST_READ_CMD)
        {
            var quests = character.Quests.Where(q => q.Status == QuestStatus.READ).ToList();

            Write((uint)character.CharNo);
            // After a 2-byte count, only the IDs of read quests follow.
            Write((ushort)quests.Count);
            foreach (var quest in quests)
                Write(quest.Quest.ID);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_SKILL_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_SKILL_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_SKILL_CMD)
        {
            // Each active skill is sent by ID, and the fields after it are all zeros, so only the
            // set of skills is real data.
            var skills = character.ActiveSkills.Values.ToList();

            Write((byte)0); // rest empower points
            Write((byte)0); // part mark
            Write((ushort)skills.Count);
            foreach (var skill in skills)
            {
                Write(skill.ActiveSkill.ID);
                Write(0u); // cool time left
                Write((ushort)0); // empower
                Write(0u); // mastery
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_PASSIVE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_PASSIVE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_PASSIVE_CMD)
        {
            // Passive skills are the dictionary's keys, and each key is written as the skill ID.
            var skills = character.PassiveSkills.Keys.ToList();

            Write((ushort)skills.Count);
            foreach (var id in skills)
                Write(id);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_ITEM_CMD : NetworkMessage
    {
        /// <summary>Every item of one of the character's inventories.</summary>
        public PROTO_NC_CHAR_CLIENT_ITEM_CMD(Character character, InventoryType type) : base(NETCOMMAND.NC_CHAR_CLIENT_ITEM_CMD)
        {
            // A missing inventory gives an empty list, so only the header is sent. At most 255
            // items are taken so the count fits its byte. The inventory type and a zero byte
            // follow, then each item through MessageWriter.WriteItemPacket.
            var items = character.GetInventory(type)?.Items.Take(255).ToList() ?? new List<ItemInstance>();

            Write((byte)items.Count);
            Write((byte)type);
            Write((byte)0);
            foreach (var item in items)
                MessageWriter.WriteItemPacket(this, item);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_CHARTITLE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_CHARTITLE_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_CHARTITLE_CMD)
        {
            var active = character.ActiveTitle;
            // With no active title, both the type byte and the element byte are zero.
            Write(active == null ? (byte)0 : (byte)active.Title.Type);
            Write(active == null ? (byte)0 : active.ElementNo);
            Write((ushort)0); // title mob
            // Every owned title follows: type and element value as single bytes, and the element
            // number at its own type's width.
            Write((ushort)character.Titles.Count);
            foreach (var title in character.Titles)
            {
                Write((byte)title.Title.Type);
                Write(title.ElementNo);
                Write((byte)title.ElementValue);
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_CHARGEDBUFF_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_CHARGEDBUFF_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_CHARGEDBUFF_CMD)
        {
            // The buff count as 2 bytes, then each buff through MessageWriter.WriteChargedBuff.
            Write((ushort)character.ChargedBuffs.Count);
            foreach (var buff in character.ChargedBuffs)
                MessageWriter.WriteChargedBuff(this, buff);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_GAME_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_GAME_CMD() : base(NETCOMMAND.NC_CHAR_CLIENT_GAME_CMD)
        {
            // Two 2-byte fields, both 0xFFFF.
            Write(ushort.MaxValue);
            Write(ushort.MaxValue);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_COININFO_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_COININFO_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_COININFO_CMD)
        {
            // Both coin amounts are cast to 8-byte unsigned values.
            Write((ulong)character.GambleCoin);
            Write((ulong)character.ExchangedGambleCoin);
        }
    }

    public class PROTO_NC_CHAR_CLIENT_CARDCOLLECT_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_CARDCOLLECT_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_CARDCOLLECT_CMD)
        {
            // A 2-byte count, then for each card its ID, its serial as 8 bytes, and its star
            // count.
            Write((ushort)character.Cards.Count);
            foreach (var card in character.Cards)
            {
                Write(card.Card.ID);
                Write((ulong)card.Serial);
                Write(card.StarCount);
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_CARDCOLLECT_BOOKMARK_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_CARDCOLLECT_BOOKMARK_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_CARDCOLLECT_BOOKMARK_CMD)
        {
            Write((ushort)character.FavoriteCards.Count);
            foreach (var card in character.FavoriteCards)
            {
                // The 2-byte bookmark slot comes before the card ID, the reverse of the collection
                // list above.
                Write((ushort)card.BookmarkSlot);
                Write(card.Card.ID);
            }
        }
    }

    public class PROTO_NC_CHAR_CLIENT_CARDCOLLECT_REWARD_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CLIENT_CARDCOLLECT_REWARD_CMD(Character character) : base(NETCOMMAND.NC_CHAR_CLIENT_CARDCOLLECT_REWARD_CMD)
        {
            // The reward count as 2 bytes, then each reward's ID.
            Write((ushort)character.Rewards.Count);
            foreach (var reward in character.Rewards)
                Write(reward.ID);
        }
    }

    public class PROTO_NC_CHAR_STAT_INCPOINTSUC_ACK : NetworkMessage
    {
        public PROTO_NC_CHAR_STAT_INCPOINTSUC_ACK(byte stat) : base(NETCOMMAND.NC_CHAR_STAT_INCPOINTSUC_ACK)
        {
            // The stat byte chosen by the caller is the whole payload; the decrease ack below has
            // the same shape.
            Write(stat);
        }
    }

    public class PROTO_NC_CHAR_STAT_DECPOINTSUC_ACK : NetworkMessage
    {
        public PROTO_NC_CHAR_STAT_DECPOINTSUC_ACK(byte stat) : base(NETCOMMAND.NC_CHAR_STAT_DECPOINTSUC_ACK)
        {
            Write(stat);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_GET_CEN_REWARD_ACK : NetworkMessage
    {
        public PROTO_NC_HOLY_PROMISE_GET_CEN_REWARD_ACK(ushort error, long reward) : base(NETCOMMAND.NC_HOLY_PROMISE_GET_CEN_REWARD_ACK)
        {
            // The error, then the reward as 8 bytes; the withdraw ack below has the same layout.
            Write(error);
            Write((ulong)reward);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK : NetworkMessage
    {
        public PROTO_NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK(ushort error, long reward) : base(NETCOMMAND.NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK)
        {
            Write(error);
            Write((ulong)reward);
        }
    }
}
