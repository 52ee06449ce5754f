using System;
using System.IO;
using System.Text;
using REDLib.Debugging;

namespace REDLib.Quests
{
    /// <summary>One quest of QuestData.shn: its start and end conditions, actions, rewards and three scripts.</summary>
    public class Quest
    {
        // A QuestData.shn record, after its 4-byte length (little-endian, packed):
        //   u16 ID
        //   start condition: u8 RequiresLevel, u8 MinLevel, u8 MaxLevel, u8 RequiresNPC, u16 NPCID,
        //                    u8 RequiresQuest, u16 QuestID, u8 RequiresClass, u8 Class, u8 RequiresGender, u8 Gender
        //   u8 n (0..5), n end NPC/mobs: u8 IsRequired, u16 ID, u8 Action, u8 Count
        //   u8 n, n end items: u8 IsRequired, u16 ID, u8 Lot
        //   u8 n, n actions: u8 IfType, u32 IfTarget, u8 ThenType, u32 ThenTarget, u16 ThenPercent, u8 ThenMinCount, u8 ThenMaxCount
        //   u8 n, n rewards: u16 Use, u16 Type, 8-byte value (EXP/MONEY i64; FAME i32; ITEM u16 id, u16 lot; ABSTATE u16 id, u16 strength, u32 keep time)
        //   u16 start, doing and end script lengths, then the three scripts as text (one command per line)
        public ushort ID { get; set; }
        public QuestStartCondition StartCondition { get; set; } = new QuestStartCondition();
        public QuestEndCondition EndCondition { get; set; } = new QuestEndCondition();
        public QuestAction[] Actions { get; set; } = new QuestAction[0];
        public QuestReward[] Rewards { get; set; } = new QuestReward[0];
        public string StartScript { get; set; } = string.Empty;
        public string DoingScript { get; set; } = string.Empty;
        public string EndScript { get; set; } = string.Empty;

        /// <summary>Reads one record (without its length prefix); null if the record is malformed.</summary>
        public static Quest Parse(byte[] data)
        {
            if (data == null)
                return null;

            try
            {
                using (var ms = new MemoryStream(data))
                using (var reader = new BinaryReader(ms))
                {
                    var quest = new Quest
                    {
                        ID = reader.ReadUInt16(),
                        StartCondition = QuestStartCondition.Read(reader)
                    };

                    var mobCount = reader.ReadByte();
                    if (mobCount > QuestEndCondition.MaxNPCMobs)
                    {
                        Log.Error($"Quest {quest.ID} has {mobCount} end NPC/mobs, at most {QuestEndCondition.MaxNPCMobs} are allowed");
                        return null;
                    }

                    quest.EndCondition.NPCMobs = ReadArray(reader, mobCount, QuestNPCMob.Read);
                    quest.EndCondition.Items = ReadArray(reader, reader.ReadByte(), QuestItem.Read);
                    quest.Actions = ReadArray(reader, reader.ReadByte(), QuestAction.Read);
                    quest.Rewards = ReadArray(reader, reader.ReadByte(), QuestReward.Read);

                    int startLength = reader.ReadUInt16(), doingLength = reader.ReadUInt16(), endLength = reader.ReadUInt16();
                    quest.StartScript = ReadScript(reader, startLength);
                    quest.DoingScript = ReadScript(reader, doingLength);
                    quest.EndScript = ReadScript(reader, endLength);

                    return quest;
                }
            }
            catch (EndOfStreamException ex)
            {
                Log.Error($"Quest record of {data.Length} bytes is cut short: {ex.Message}");
                return null;
            }
        }

        private static T[] ReadArray<T>(BinaryReader reader, int count, Func<BinaryReader, T> read)
        {
            var result = new T[count];
            for (var i = 0; i < count; i++)
                result[i] = read(reader);
            return result;
        }

        private static string ReadScript(BinaryReader reader, int length)
        {
            var bytes = reader.ReadBytes(length);
            if (bytes.Length < length)
                throw new EndOfStreamException("Quest script is cut short");

            return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        }
    }
}
