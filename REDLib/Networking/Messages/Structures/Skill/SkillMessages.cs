using System;
using REDLib.GameObjects;
using REDLib.Mathematics;
using REDLib.Skills;

namespace REDLib.Networking.Messages.Structures.Skill
{
    /// <summary>Cool times to show: their number, then each skill and its cool time in milliseconds.</summary>
    public class PROTO_NC_SKILL_COOLTIME_CMD : NetworkMessage
    {
        public PROTO_NC_SKILL_COOLTIME_CMD() : base(NETCOMMAND.NC_SKILL_COOLTIME_CMD) { }

        public PROTO_NC_SKILL_COOLTIME_CMD(ActiveSkillInstance skill, int coolTime) : this()
        {
            // The count is always 1: this message carries exactly one skill.
            Write((ushort)1);
            Write(skill.ActiveSkill.ID);
            // A negative cool time is sent as 0 rather than wrapping around in the uint cast.
            Write((uint)Math.Max(coolTime, 0));
        }
    }

    /// <summary>The answer to choosing a production skill: the skill and the result.</summary>
    public class PROTO_NC_SKILL_PRODUCTFIELD_ACK : NetworkMessage
    {
        public PROTO_NC_SKILL_PRODUCTFIELD_ACK() : base(NETCOMMAND.NC_SKILL_PRODUCTFIELD_ACK) { }

        public PROTO_NC_SKILL_PRODUCTFIELD_ACK(ushort skill, ushort result) : this()
        {
            Write(skill);
            Write(result);
        }
    }

    /// <summary>An object warped by a skill: its handle, where it was, where it is now, and the skill.</summary>
    public class PROTO_NC_SKILL_WARP_CMD : NetworkMessage
    {
        public PROTO_NC_SKILL_WARP_CMD() : base(NETCOMMAND.NC_SKILL_WARP_CMD) { }

        public PROTO_NC_SKILL_WARP_CMD(GameObject obj, Vector2 from, Vector2 to, int skillID) : this()
        {
            // Handle and skill ID take 16 bits each; the position where the object was comes
            // before the one it warped to.
            Write((ushort)obj.Handle);
            Write(from.X);
            Write(from.Y);
            Write(to.X);
            Write(to.Y);
            Write((ushort)skillID);
        }
    }
}
