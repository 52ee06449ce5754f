/*
 * Passes the client's quest requests to QuestService for the sender's character: reading,
 * starting, select-starting, giving up, choosing a reward item and answering a quest script's
 * question. Most carry a 16-bit quest ID first. The script answer looks up the character's quest
 * and drops the answer when that quest has no script parser.
 */
using REDLib.Networking.Messages;
using REDLib.Quests;
using ZoneServer.Services;

namespace ZoneServer.Handlers
{
    public static class QuestHandlers
    {
        [MessageHandler(NETCOMMAND.NC_QUEST_READ_REQ)]
        public static void NC_QUEST_READ_REQ(NetworkMessage Msg)
        {
            QuestService.Read(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_QUEST_START_REQ)]
        public static void NC_QUEST_START_REQ(NetworkMessage Msg)
        {
            QuestService.Start(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_QUEST_SELECT_START_REQ)]
        public static void NC_QUEST_SELECT_START_REQ(NetworkMessage Msg)
        {
            QuestService.SelectStart(Msg.Client.Character, Msg.ReadUInt16(), Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_QUEST_GIVE_UP_REQ)]
        public static void NC_QUEST_GIVE_UP_REQ(NetworkMessage Msg)
        {
            QuestService.Abort(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_QUEST_REWARD_SELECT_ITEM_INDEX_CMD)]
        public static void NC_QUEST_REWARD_SELECT_ITEM_INDEX_CMD(NetworkMessage Msg)
        {
            // The quest ID is followed by one byte, the index of the chosen reward item.
            QuestService.SelectReward(Msg.Client.Character, Msg.ReadUInt16(), Msg.ReadByte());
        }

        /// <summary>The answer to a script's question: the quest, the command asked, the answer and the NPC that asked.</summary>
        [MessageHandler(NETCOMMAND.NC_QUEST_SCRIPT_CMD_ACK)]
        public static void NC_QUEST_SCRIPT_CMD_ACK(NetworkMessage Msg)
        {
            ushort questID = Msg.ReadUInt16();
            QuestInstance quest = Msg.Client.Character.Quests.First(q => q.Quest.ID == questID);
            if (quest?.ScriptParser == null)
                return;

            // Arguments run left to right, so the fields are read in wire order: the command
            // (32-bit, cast to QuestScriptCommand), the 32-bit answer, then the 16-bit NPC handle.
            // This holds even though the character sits between them in the call.
            QuestService.Result(quest, (QuestScriptCommand)Msg.ReadUInt32(), Msg.ReadInt32(), Msg.Client.Character, Msg.ReadUInt16());
        }
    }
}
