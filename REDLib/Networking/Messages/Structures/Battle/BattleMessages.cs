/*
 * Builds the outgoing battle packets: target gauges, abnormal states, exp and fame, HP, SP and LP
 * changes, level-ups, kills, skill hit results, parameter changes, the dead menu and free stat
 * points. Each is a NetworkMessage whose constructor picks the command and then writes its fields
 * in wire order. Where the code allows a null object, 0xFFFF takes the place of its handle. Keep
 * time and remaining HP are floored at zero before the unsigned cast, and lists whose count is one
 * byte are capped at 255 entries.
 */
using System.Collections.Generic;
using System.Linq;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Skills;

namespace REDLib.Networking.Messages.Structures.Battle
{
    public class PROTO_NC_BAT_TARGETINFO_CMD : NetworkMessage
    {
        /// <summary>The target's gauges; a null target clears the target window.</summary>
        public PROTO_NC_BAT_TARGETINFO_CMD(byte order, GameObject target) : base(NETCOMMAND.NC_BAT_TARGETINFO_CMD)
        {
            Write(order);
            // A null target still gets a full record of placeholders, in the same field order as a
            // real target. These are handle 0xFFFF, six zero gauges in place of HP, SP and LP with
            // their maxima, a zero level byte and a zero 2-byte field. The method then returns
            // before the real fields are written.
            if (target == null)
            {
                Write(ushort.MaxValue);
                for (int i = 0; i < 6; i++)
                    Write(0u);
                Write((byte)0);
                Write((ushort)0);
                return;
            }

            Write((ushort)target.Handle);
            Write((uint)target.Stats.CurrentHP);
            Write((uint)target.Stats.CurrentMaxHP);
            Write((uint)target.Stats.CurrentSP);
            Write((uint)target.Stats.CurrentMaxSP);
            Write((uint)target.Stats.CurrentLP);
            Write((uint)target.Stats.CurrentMaxLP);
            Write(target.Level);
            Write((ushort)0);
        }
    }

    public class PROTO_NC_BAT_ABSTATEINFORM_NOEFFECT_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_ABSTATEINFORM_NOEFFECT_CMD(AbStateInstance abstate) : base(NETCOMMAND.NC_BAT_ABSTATEINFORM_NOEFFECT_CMD)
        {
            Write((uint)abstate.AbState.Index);
            // A negative keep time is floored at 0 before the unsigned cast, so -5 sends 0 instead
            // of wrapping to 4294967291.
            Write((uint)System.Math.Max(0, abstate.KeepTime));
        }
    }

    public class PROTO_NC_BAT_ABSTATESET_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_ABSTATESET_CMD(AbStateInstance abstate) : base(NETCOMMAND.NC_BAT_ABSTATESET_CMD)
        {
            Write((ushort)abstate.Owner.Handle);
            // The set and reset commands share this layout: owner handle, then the state index as
            // 4 bytes.
            Write((uint)abstate.AbState.Index);
        }
    }

    public class PROTO_NC_BAT_ABSTATERESET_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_ABSTATERESET_CMD(AbStateInstance abstate) : base(NETCOMMAND.NC_BAT_ABSTATERESET_CMD)
        {
            Write((ushort)abstate.Owner.Handle);
            Write((uint)abstate.AbState.Index);
        }
    }

    public class PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_CMD(AbStateInstance abstate) : base(NETCOMMAND.NC_BRIEFINFO_ABSTATE_CHANGE_CMD)
        {
            Write((ushort)abstate.Owner.Handle);
            // After the owner's handle, MessageWriter.WriteAbState writes the state itself.
            MessageWriter.WriteAbState(this, abstate);
        }
    }

    public class PROTO_NC_BAT_EXPGAIN_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_EXPGAIN_CMD(int exp, GameObject killed) : base(NETCOMMAND.NC_BAT_EXPGAIN_CMD)
        {
            Write((uint)exp);
            // With no killed object, 0xFFFF is sent as the handle.
            Write(killed == null ? ushort.MaxValue : (ushort)killed.Handle);
        }
    }

    public class PROTO_NC_BAT_EXPLOST_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_EXPLOST_CMD(int lostExp) : base(NETCOMMAND.NC_BAT_EXPLOST_CMD)
        {
            Write((uint)lostExp);
        }
    }

    public class PROTO_NC_BAT_FAMEGAIN_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_FAMEGAIN_CMD(int fame) : base(NETCOMMAND.NC_BAT_FAMEGAIN_CMD)
        {
            Write((uint)fame);
        }
    }

    public class PROTO_NC_CHAR_FAMECHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_FAMECHANGE_CMD(int fame) : base(NETCOMMAND.NC_CHAR_FAMECHANGE_CMD)
        {
            Write((uint)fame);
        }
    }

    public class PROTO_NC_BAT_HPCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_HPCHANGE_CMD(GameObject obj) : base(NETCOMMAND.NC_BAT_HPCHANGE_CMD)
        {
            Write((uint)obj.Stats.CurrentHP);
            Write((ushort)0); // hp change order
        }
    }

    public class PROTO_NC_BAT_SPCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SPCHANGE_CMD(GameObject obj) : base(NETCOMMAND.NC_BAT_SPCHANGE_CMD)
        {
            Write((uint)obj.Stats.CurrentSP);
        }
    }

    public class PROTO_NC_BAT_LPCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_LPCHANGE_CMD(GameObject obj) : base(NETCOMMAND.NC_BAT_LPCHANGE_CMD)
        {
            Write((uint)obj.Stats.CurrentLP);
        }
    }

    public class PROTO_NC_BAT_LEVELUP_CMD : NetworkMessage
    {
        /// <summary>The new level, the mob that gave it, and the character's parameters at that level.</summary>
        public PROTO_NC_BAT_LEVELUP_CMD(Character character, GameObject killed, CharacterCommon chrCommon) : base(NETCOMMAND.NC_BAT_LEVELUP_CMD)
        {
            Write(character.Level);
            Write(killed == null ? ushort.MaxValue : (ushort)killed.Handle);
            // Two exp thresholds come from CharacterCommon.GetNextEXP, for indices Level - 1 and
            // Level, each as 8 bytes. A level-10 character sends the values for 9 and 10.
            Write((ulong)chrCommon.GetNextEXP(character.Level - 1));
            Write((ulong)chrCommon.GetNextEXP(character.Level));

            var stats = character.Stats;
            // The current stats follow as eighteen 4-byte values in a fixed order, ending with the
            // HP and SP stone maxima.
            Write((uint)stats.CurrentSTR);
            Write((uint)stats.CurrentEND);
            Write((uint)stats.CurrentDEX);
            Write((uint)stats.CurrentINT);
            Write((uint)stats.CurrentSPR);
            Write((uint)stats.CurrentMinDmg);
            Write((uint)stats.CurrentMaxDmg);
            Write((uint)stats.CurrentDef);
            Write((uint)stats.CurrentAim);
            Write((uint)stats.CurrentEvasion);
            Write((uint)stats.CurrentMinMDmg);
            Write((uint)stats.CurrentMaxMDmg);
            Write((uint)stats.CurrentMDef);
            Write((uint)stats.CurrentMaxHP);
            Write((uint)stats.CurrentMaxSP);
            Write((uint)stats.CurrentMaxLP);
            Write((uint)stats.CurrentMaxHPStones);
            Write((uint)stats.CurrentMaxSPStones);
        }
    }

    public class PROTO_NC_BAT_SUMEONELEVELUP_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_SUMEONELEVELUP_CMD(Character character, GameObject killed) : base(NETCOMMAND.NC_BAT_SUMEONELEVELUP_CMD)
        {
            Write((ushort)character.Handle);
            Write(character.Level);
            Write(killed == null ? ushort.MaxValue : (ushort)killed.Handle);
        }
    }

    public class PROTO_NC_BAT_REALLYKILL_CMD : NetworkMessage
    {
        public PROTO_NC_BAT_REALLYKILL_CMD(GameObject dead, GameObject killer) : base(NETCOMMAND.NC_BAT_REALLYKILL_CMD)
        {
            Write((ushort)dead.Handle);
            Write(killer == null ? ushort.MaxValue : (ushort)killer.Handle);
        }
    }

    public class PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD : NetworkMessage
    {
        /// <summary>One target's HP change done by an item or effect, without a cast skill.</summary>
        public PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD(GameObject caster, GameObject target, SkillFlag flags, int hpChange, int restHP)
            : base(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD)
        {
            // Built as a one-entry hit list: skill index 0, the caster's handle, a count of 1 and
            // a zero byte. One target entry follows in the same layout the blast constructor uses,
            // with the flags taken from the caller, not computed.
            Write((ushort)0);
            Write((ushort)caster.Handle);
            Write((byte)1);
            Write((byte)0);
            Write((ushort)target.Handle);
            Write((ushort)flags);
            Write((uint)hpChange);
            Write((uint)System.Math.Max(restHP, 0));
            Write((ushort)0);
        }

        /// <summary>What a skill blast did to each target it hit.</summary>
        public PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD(SkillBlast blast, IList<SkillResult> results)
            : base(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD)
        {
            // A null result list sends zero entries, and at most 255 are taken so the count fits
            // its byte.
            var list = results?.Take(255).ToList() ?? new List<SkillResult>();

            Write(blast.SkillIndex);
            // A blast without a caster sends 0xFFFF.
            Write(blast.Caster == null ? ushort.MaxValue : (ushort)blast.Caster.Handle);
            Write((byte)list.Count);
            Write((byte)0);
            foreach (var result in list)
            {
                // Flags are built bit by bit from the result. A damaging critical hit that leaves
                // RestHP at 0 gives 0x0001 | 0x0002 | 0x0100 = 0x0103, and bit 0x0100 is set
                // whenever RestHP is zero or below.
                ushort flags = 0;
                if (result.IsDamage) flags |= 0x0001;
                if (result.IsCritical) flags |= 0x0002;
                if (result.IsMiss) flags |= 0x0004;
                if (result.IsShieldBlock) flags |= 0x0008;
                if (result.IsHeal) flags |= 0x0010;
                if (result.IsEnchant) flags |= 0x0020;
                if (result.IsResist) flags |= 0x0040;
                if (result.RestHP <= 0) flags |= 0x0100;

                Write((ushort)result.Target.Handle);
                Write(flags);
                Write((uint)result.HPChange);
                // RestHP is floored at 0 before the unsigned cast; the flag check above still saw
                // the unclamped value.
                Write((uint)System.Math.Max(result.RestHP, 0));
                Write((ushort)0);
            }
        }
    }

    public class PROTO_NC_CHAR_CHANGEPARAMCHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_CHANGEPARAMCHANGE_CMD(IList<ParameterChange> changes) : base(NETCOMMAND.NC_CHAR_CHANGEPARAMCHANGE_CMD)
        {
            // Null changes send a zero count, and at most 255 are taken. Each change is a type
            // byte, then a 4-byte value.
            var list = changes?.Take(255).ToList() ?? new List<ParameterChange>();
            Write((byte)list.Count);
            foreach (var change in list)
            {
                Write((byte)change.Type);
                Write((uint)change.Value);
            }
        }
    }

    public class PROTO_NC_CHAR_DEADMENU_CMD : NetworkMessage
    {
        /// <summary>The dead menu: seconds until the forced return, the exp lost (per mille) and the options shown.</summary>
        public PROTO_NC_CHAR_DEADMENU_CMD(int seconds, int expLoss, REDLib.Battle.DeadMenuType type) : base(NETCOMMAND.NC_CHAR_DEADMENU_CMD)
        {
            Write((uint)seconds);
            Write((uint)expLoss);
            Write((byte)type);
        }
    }

    public class PROTO_NC_CHAR_STAT_REMAINPOINT_CMD : NetworkMessage
    {
        public PROTO_NC_CHAR_STAT_REMAINPOINT_CMD(Character character) : base(NETCOMMAND.NC_CHAR_STAT_REMAINPOINT_CMD)
        {
            // Free stat points go out at the width of their property's type.
            Write(character.FreeStatPoints);
        }
    }
}
