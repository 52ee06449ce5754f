using System;
using REDLib.Collections;
using REDLib.Quests;

namespace REDLib.Networking.Messages.Structures.Quest
{
    /// <summary>
    /// A step of a quest script for the client: the quest, the command, whether it comes from the field, then three
    /// arguments (for a caption: its text index, the talker type and the NPC; for a failed command: the command, 0 and the error).
    /// </summary>
    public class PROTO_NC_QUEST_SCRIPT_CMD_REQ : NetworkMessage
    {
        public PROTO_NC_QUEST_SCRIPT_CMD_REQ() : base(NETCOMMAND.NC_QUEST_SCRIPT_CMD_REQ) { }

        public PROTO_NC_QUEST_SCRIPT_CMD_REQ(ushort questID, QuestScriptCommand command, bool fromField, int value, int talkerType = 0, ushort npcID = 0) : this()
        {
            // Both constructors go through WriteStep, so the layout is the same and only the
            // meaning of the three arguments changes.
            WriteStep(questID, command, fromField, value, talkerType, npcID);
        }

        /// <summary>
        /// For a failed command, argument 1 is the failed command, argument 2 is value, and
        /// argument 3 is the error.
        /// </summary>
        public PROTO_NC_QUEST_SCRIPT_CMD_REQ(ushort questID, QuestScriptCommand command, bool fromField, QuestScriptCommand failedCommand, int value, ushort error) : this()
        {
            WriteStep(questID, command, fromField, (int)failedCommand, value, error);
        }

        private void WriteStep(ushort questID, QuestScriptCommand command, bool fromField, int argument1, int argument2, int argument3)
        {
            Write(questID);
            // The command is sent as 4 bytes.
            Write((uint)command);
            Write(fromField);
            Write(argument1);
            Write(argument2);
            Write(argument3);
        }
    }

    /// <summary>A mob that counts for quests was killed: the mob, then the quests it counted for.</summary>
    public class PROTO_NC_QUEST_NOTIFY_MOB_KILL_CMD : NetworkMessage
    {
        public PROTO_NC_QUEST_NOTIFY_MOB_KILL_CMD() : base(NETCOMMAND.NC_QUEST_NOTIFY_MOB_KILL_CMD) { }

        public PROTO_NC_QUEST_NOTIFY_MOB_KILL_CMD(FastList<QuestInstance> quests, ushort mobID) : this()
        {
            Write(mobID);
            // The quest count is sent as one byte, followed by one quest ID per quest.
            Write((byte)quests.Count);
            foreach (var quest in quests)
                Write(quest.Quest.ID);
        }
    }

    public class PROTO_NC_QUEST_READ_ACK : NetworkMessage
    {
        public PROTO_NC_QUEST_READ_ACK() : base(NETCOMMAND.NC_QUEST_READ_ACK) { }

        public PROTO_NC_QUEST_READ_ACK(ushort error, ushort questID) : this()
        {
            Write(error);
            Write(questID);
        }
    }

    public class PROTO_NC_QUEST_START_ACK : NetworkMessage
    {
        public PROTO_NC_QUEST_START_ACK() : base(NETCOMMAND.NC_QUEST_START_ACK) { }

        public PROTO_NC_QUEST_START_ACK(ushort error) : this()
        {
            Write(error);
        }
    }

    public class PROTO_NC_QUEST_SELECT_START_ACK : NetworkMessage
    {
        public PROTO_NC_QUEST_SELECT_START_ACK() : base(NETCOMMAND.NC_QUEST_SELECT_START_ACK) { }

        public PROTO_NC_QUEST_SELECT_START_ACK(ushort npcID, ushort questID, ushort error) : this()
        {
            Write(npcID);
            Write(questID);
            Write(error);
        }
    }

    public class PROTO_NC_QUEST_GIVE_UP_ACK : NetworkMessage
    {
        public PROTO_NC_QUEST_GIVE_UP_ACK() : base(NETCOMMAND.NC_QUEST_GIVE_UP_ACK) { }

        public PROTO_NC_QUEST_GIVE_UP_ACK(ushort questID, ushort error) : this()
        {
            Write(questID);
            Write(error);
        }
    }

    /// <summary>When the repeatable quests reset next: the next day, week (Monday) and month, as Unix times.</summary>
    public class PROTO_NC_QUEST_RESET_TIME_CLIENT_CMD : NetworkMessage
    {
        public PROTO_NC_QUEST_RESET_TIME_CLIENT_CMD() : base(NETCOMMAND.NC_QUEST_RESET_TIME_CLIENT_CMD)
        {
            // All three times are local midnights taken from the server's clock.
            var today = DateTime.Today;
            var nextDay = today.AddDays(1);
            // Days until the next Monday. On a Wednesday (day 3), (1 - 3 + 7) % 7 = 5.
            var daysToMonday = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            // On a Monday the result is 0; a full week is used instead, so the reset is never
            // today.
            var nextWeek = today.AddDays(daysToMonday == 0 ? 7 : daysToMonday);
            // Starts from the 1st before adding a month, so from January 31 the result is February
            // 1 and not February 28.
            var nextMonth = new DateTime(today.Year, today.Month, 1).AddMonths(1);

            Write(ToUnixTime(nextDay));
            Write(ToUnixTime(nextWeek));
            Write(ToUnixTime(nextMonth));
        }

        /// <summary>
        /// A local Kind gives the local UTC offset, so this is the instant of local midnight in
        /// Unix seconds, cut to 4 bytes.
        /// </summary>
        private static int ToUnixTime(DateTime localTime) => (int)new DateTimeOffset(localTime).ToUnixTimeSeconds();
    }
}
