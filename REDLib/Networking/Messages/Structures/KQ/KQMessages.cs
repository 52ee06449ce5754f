/*
 * Builds kingdom quest notices for a map: completion and failure carry no payload, while the
 * others send kill progress, remaining deaths, team scores and a character's team. Each class has
 * a parameterless constructor that makes a message with no payload, and the constructors that take
 * values chain to it and then append their fields.
 */
using REDLib.GameObjects.Characters;

namespace REDLib.Networking.Messages.Structures.KQ
{
    /// <summary>The kingdom quest of the map was completed.</summary>
    public class PROTO_NC_KQ_COMPLETE_CMD : NetworkMessage
    {
        public PROTO_NC_KQ_COMPLETE_CMD() : base(NETCOMMAND.NC_KQ_COMPLETE_CMD) { }
    }

    /// <summary>The kingdom quest of the map failed.</summary>
    public class PROTO_NC_KQ_FAIL_CMD : NetworkMessage
    {
        public PROTO_NC_KQ_FAIL_CMD() : base(NETCOMMAND.NC_KQ_FAIL_CMD) { }
    }

    public class PROTO_NC_KQ_MOBKILLNUMBER_CMD : NetworkMessage
    {
        public PROTO_NC_KQ_MOBKILLNUMBER_CMD() : base(NETCOMMAND.NC_KQ_MOBKILLNUMBER_CMD) { }

        public PROTO_NC_KQ_MOBKILLNUMBER_CMD(int killCount, int goalCount) : this()
        {
            // Both counts are cut to their low 16 bits, so 70000 goes out as 4464.
            Write((ushort)killCount);
            Write((ushort)goalCount);
        }
    }

    public class PROTO_NC_KQ_RESTDEADNUM_CMD : NetworkMessage
    {
        public PROTO_NC_KQ_RESTDEADNUM_CMD() : base(NETCOMMAND.NC_KQ_RESTDEADNUM_CMD) { }

        public PROTO_NC_KQ_RESTDEADNUM_CMD(int restDeadCount) : this()
        {
            Write(restDeadCount);
        }
    }

    public class PROTO_NC_KQ_SCORE_INFO_CMD : NetworkMessage
    {
        public PROTO_NC_KQ_SCORE_INFO_CMD() : base(NETCOMMAND.NC_KQ_SCORE_INFO_CMD) { }

        public PROTO_NC_KQ_SCORE_INFO_CMD(int[] teamScores) : this()
        {
            // A null array sends a count of 0 and no scores; each score follows as a 4-byte int.
            teamScores = teamScores ?? new int[0];
            Write((byte)teamScores.Length);
            foreach (var score in teamScores)
                Write(score);
        }
    }

    public class PROTO_NC_KQ_TEAM_TYPE_CMD : NetworkMessage
    {
        /// <summary>The team value a character outside of any kingdom quest team has.</summary>
        public const byte NoTeam = 2;

        public PROTO_NC_KQ_TEAM_TYPE_CMD() : base(NETCOMMAND.NC_KQ_TEAM_TYPE_CMD) { }

        public PROTO_NC_KQ_TEAM_TYPE_CMD(Character character) : this()
        {
            var kqPlayer = character.KQPlayer;
            // A character with no KQPlayer is reported as NoTeam.
            Write(kqPlayer == null ? NoTeam : (byte)kqPlayer.TeamType);
        }
    }
}
