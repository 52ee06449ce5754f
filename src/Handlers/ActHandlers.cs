/*
 * Turns the client's action messages (chat, shout, emoticons, NPC clicks and menus, walking,
 * running, stopping, tents and gathering) into calls on the logic and service classes for the
 * sender's character. Each handler reads the message fields in the order they arrive and passes
 * them on. The only state carried from one message to the next is the character's Target: the NPC
 * click sets it and the menu answer reads it, so the click must come before its menu answer.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using ZoneServer.Logic;
using ZoneServer.Services;

namespace ZoneServer.Handlers
{
    public static class ActHandlers
    {
        [MessageHandler(NETCOMMAND.NC_ACT_CHAT_REQ)]
        public static void NC_ACT_CHAT_REQ(NetworkMessage Msg)
        {
            byte itemLinkDataCount = Msg.ReadByte();
            byte length = Msg.ReadByte();
            string content = Msg.ReadString(length);
            // The item link bytes follow the text. C# evaluates arguments left to right, so
            // ReadBytes runs after the string has been read and takes every byte that is left.
            CharacterLogic.Chat(Msg.Client.Character, itemLinkDataCount, length, content, Msg.ReadBytes(Msg.RemainingBytes));
        }

        [MessageHandler(NETCOMMAND.NC_ACT_SHOUT_CMD)]
        public static void NC_ACT_SHOUT_CMD(NetworkMessage Msg)
        {
            byte itemLinkDataCount = Msg.ReadByte();
            byte length = Msg.ReadByte();
            string content = Msg.ReadString(length);
            // Same layout as chat: link count, text length, text, then the remaining bytes as item
            // link data.
            CharacterLogic.Shout(Msg.Client.Character, itemLinkDataCount, length, content, Msg.ReadBytes(Msg.RemainingBytes));
        }

        [MessageHandler(NETCOMMAND.NC_ACT_EMOTICON_CMD)]
        public static void NC_ACT_EMOTICON_CMD(NetworkMessage Msg)
        {
            CharacterLogic.StartEmoticon(Msg.Client.Character, Msg.ReadByte());
        }

        [MessageHandler(NETCOMMAND.NC_ACT_EMOTICONSTOP_CMD)]
        public static void NC_ACT_EMOTICONSTOP_CMD(NetworkMessage Msg)
        {
            byte emoticonID = Msg.ReadByte();
            // The emoticon ID comes off the message before the 16-bit value that follows it.
            CharacterLogic.StopEmoticon(Msg.Client.Character, emoticonID, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_ACT_NPCCLICK_CMD)]
        public static void NC_ACT_NPCCLICK_CMD(NetworkMessage Msg)
        {
            ushort handle = Msg.ReadUInt16();
            // the clicked NPC is the one whose menu the answer (NC_ACT_NPCMENUOPEN_ACK) opens
            if (MapService.FindObject(Msg.Client.Character.Position.Map, handle) is NPCInstance npc)
                Msg.Client.Character.Target = npc;
            // Interact gets the handle even when no NPC was found on the map; in that case the
            // Target stays as it was.
            NPCLogic.Interact(Msg.Client.Character, handle);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_NPCMENUOPEN_ACK)]
        public static void NC_ACT_NPCMENUOPEN_ACK(NetworkMessage Msg)
        {
            // A true answer opens trade with the NPC that the click stored as Target. If the
            // Target is not an NPCInstance, the as cast passes null to BeginTrade.
            if (Msg.ReadBoolean())
                NPCLogic.BeginTrade(Msg.Client.Character, Msg.Client.Character.Target as NPCInstance);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_ENDOFTRADE_CMD)]
        public static void NC_ACT_ENDOFTRADE_CMD(NetworkMessage Msg)
        {
            NPCLogic.EndTrade(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_MOVEWALK_CMD)]
        public static void NC_ACT_MOVEWALK_CMD(NetworkMessage Msg)
        {
            Move(Msg, MoveState.Walking);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_MOVERUN_CMD)]
        public static void NC_ACT_MOVERUN_CMD(NetworkMessage Msg)
        {
            Move(Msg, MoveState.Running);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_STOP_REQ)]
        public static void NC_ACT_STOP_REQ(NetworkMessage Msg)
        {
            // The stop point is two 32-bit coordinates read one after the other.
            MoveLogic.Stop(Msg.Client.Character, new Vector2(Msg.ReadUInt32(), Msg.ReadUInt32()));
        }

        [MessageHandler(NETCOMMAND.NC_ACT_PITCHTENT_REQ)]
        public static void NC_ACT_PITCHTENT_REQ(NetworkMessage Msg)
        {
            MiniHouseLogic.PitchTent(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_FOLDTENT_REQ)]
        public static void NC_ACT_FOLDTENT_REQ(NetworkMessage Msg)
        {
            MiniHouseLogic.FoldTent(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_GATHERSTART_REQ)]
        public static void NC_ACT_GATHERSTART_REQ(NetworkMessage Msg)
        {
            BattleLogic.Gather(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_ACT_GATHERCOMPLETE_REQ)]
        public static void NC_ACT_GATHERCOMPLETE_REQ(NetworkMessage Msg)
        {
            BattleLogic.CompleteGather(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_GATHERCANCEL_CMD)]
        public static void NC_ACT_GATHERCANCEL_CMD(NetworkMessage Msg)
        {
            BattleLogic.CancelGather(Msg.Client.Character);
        }

        /// <summary>
        /// Shared by walking and running, which differ only in the MoveState passed on. The start
        /// point is read before the destination, and each is two 32-bit coordinates.
        /// </summary>
        private static void Move(NetworkMessage Msg, MoveState State)
        {
            var from = new Vector2(Msg.ReadUInt32(), Msg.ReadUInt32());
            var to = new Vector2(Msg.ReadUInt32(), Msg.ReadUInt32());
            MoveLogic.Move(Msg.Client.Character, from, to, State);
        }
    }
}
