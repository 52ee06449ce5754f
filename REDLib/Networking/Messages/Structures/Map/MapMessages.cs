/*
 * Builds the map messages of a zone: accepting or refusing a map login, whether a revive item may
 * be used, the kind of field, the battle zone switches and the town portal answer. The
 * constructors that take values chain to an empty parameterless one and then append their fields.
 * The login acceptance is the largest: experience bounds, stat pairs written through WriteStat,
 * the maximum points and stones, the resistances, then the position.
 */
using REDLib.GameObjects.Characters;

namespace REDLib.Networking.Messages.Structures.Map
{
    /// <summary>
    /// Accepts a character's map login: its handle, its parameters (experience bounds, then each stat as base and
    /// bonus, then the maximum points and the resistances), and where it stands.
    /// </summary>
    public class PROTO_NC_MAP_LOGIN_ACK : NetworkMessage
    {
        public PROTO_NC_MAP_LOGIN_ACK() : base(NETCOMMAND.NC_MAP_LOGIN_ACK) { }

        public PROTO_NC_MAP_LOGIN_ACK(Character character, CharacterCommon common) : this()
        {
            var stats = character.Stats;

            Write((ushort)character.Handle);

            // The two experience bounds: GetNextEXP of the level below the character's level, then
            // of its level.
            Write((ulong)common.GetNextEXP(character.Level - 1));
            Write((ulong)common.GetNextEXP(character.Level));

            // For the five primary stats, as for the resistances below, Stats holds the total
            // including bonuses, so the base is the total minus the bonus: CurrentSTR 50 with
            // BonusSTR 8 sends 42, then 8.
            WriteStat(stats.CurrentSTR - stats.BonusSTR, stats.BonusSTR);
            WriteStat(stats.CurrentEND - stats.BonusEND, stats.BonusEND);
            WriteStat(stats.CurrentDEX - stats.BonusDEX, stats.BonusDEX);
            WriteStat(stats.CurrentINT - stats.BonusINT, stats.BonusINT);
            WriteStat(stats.CurrentSPR - stats.BonusSPR, stats.BonusSPR);
            // These combat values are kept as a separate base and bonus and are sent as they are.
            WriteStat(stats.BaseMinDmg, stats.BonusMinDmg);
            WriteStat(stats.BaseMaxDmg, stats.BonusMaxDmg);
            WriteStat(stats.BaseDef, stats.BonusDef);
            WriteStat(stats.BaseMinMDmg, stats.BonusMinMDmg);
            WriteStat(stats.BaseMaxMDmg, stats.BonusMaxMDmg);
            WriteStat(stats.BaseMDef, stats.BonusMDef);
            WriteStat(stats.BaseAim, stats.BonusAim);
            WriteStat(stats.BaseEvasion, stats.BonusEvasion);

            // The maxima are sent as single values, with no base and bonus split.
            Write((uint)stats.CurrentMaxHP);
            Write((uint)stats.CurrentMaxSP);
            Write((uint)stats.CurrentMaxLP);
            Write((uint)stats.CurrentMaxHPStones);
            Write((uint)stats.CurrentMaxSPStones);

            WriteStat(stats.CurrentIllnessResistance - stats.BonusIllnessResistance, stats.BonusIllnessResistance);
            WriteStat(stats.CurrentDiseaseResistance - stats.BonusDiseaseResistance, stats.BonusDiseaseResistance);
            WriteStat(stats.CurrentCurseResistance - stats.BonusCurseResistance, stats.BonusCurseResistance);
            WriteStat(stats.CurrentStunResistance - stats.BonusStunResistance, stats.BonusStunResistance);

            // The position goes out as signed 32-bit values.
            Write((int)character.Position.X);
            Write((int)character.Position.Y);
        }

        /// <summary>
        /// Each stat takes 8 bytes: the base, then the bonus, each as the low 32 bits of the long.
        /// </summary>
        private void WriteStat(long baseValue, long bonus)
        {
            Write((uint)baseValue);
            Write((uint)bonus);
        }
    }

    /// <summary>Refuses a map login: the error, and the index of the data file whose checksum did not match.</summary>
    public class PROTO_NC_MAP_LOGINFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_MAP_LOGINFAIL_ACK() : base(NETCOMMAND.NC_MAP_LOGINFAIL_ACK) { }

        public PROTO_NC_MAP_LOGINFAIL_ACK(ushort error, byte wrongDataIndex) : this()
        {
            Write(error);
            Write(wrongDataIndex);
        }
    }

    public class PROTO_NC_MAP_CAN_USE_REVIVEITEM_CMD : NetworkMessage
    {
        public PROTO_NC_MAP_CAN_USE_REVIVEITEM_CMD() : base(NETCOMMAND.NC_MAP_CAN_USE_REVIVEITEM_CMD) { }

        public PROTO_NC_MAP_CAN_USE_REVIVEITEM_CMD(bool canUse) : this()
        {
            Write(canUse);
        }
    }

    /// <summary>The kind of field (town, field, instance ...) the character's map is.</summary>
    public class PROTO_NC_MAP_FIELD_ATTRIBUTE_CMD : NetworkMessage
    {
        public PROTO_NC_MAP_FIELD_ATTRIBUTE_CMD() : base(NETCOMMAND.NC_MAP_FIELD_ATTRIBUTE_CMD) { }

        public PROTO_NC_MAP_FIELD_ATTRIBUTE_CMD(Character character) : this()
        {
            // Needs the whole chain from the character's position to the field to be set; the
            // field type is sent as an unsigned 32-bit value.
            Write((uint)character.Position.Map.Map.Field.Type);
        }
    }

    public class PROTO_NC_MAP_PARTYBATTLEZONE_ON_CMD : NetworkMessage
    {
        public PROTO_NC_MAP_PARTYBATTLEZONE_ON_CMD() : base(NETCOMMAND.NC_MAP_PARTYBATTLEZONE_ON_CMD) { }
    }

    public class PROTO_NC_MAP_KQTEAMBATTLEZONE_ON_CMD : NetworkMessage
    {
        public PROTO_NC_MAP_KQTEAMBATTLEZONE_ON_CMD() : base(NETCOMMAND.NC_MAP_KQTEAMBATTLEZONE_ON_CMD) { }
    }

    public class PROTO_NC_MAP_TOWNPORTAL_ACK : NetworkMessage
    {
        public PROTO_NC_MAP_TOWNPORTAL_ACK() : base(NETCOMMAND.NC_MAP_TOWNPORTAL_ACK) { }

        public PROTO_NC_MAP_TOWNPORTAL_ACK(TownPortalErrorCode error) : this()
        {
            // The error code is sent as its 16-bit value.
            Write((ushort)error);
        }
    }
}
