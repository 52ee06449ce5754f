using System.IO;

namespace REDLib.Quests
{
    /// <summary>An NPC or mob a quest's end condition names (a kill count, or the NPC to report to).</summary>
    public class QuestNPCMob
    {
        public bool IsRequired { get; set; }
        public ushort ID { get; set; }
        public QuestNPCMobAction Action { get; set; }
        public byte Count { get; set; }

        internal static QuestNPCMob Read(BinaryReader reader)
        {
            return new QuestNPCMob
            {
                IsRequired = reader.ReadByte() != 0,
                ID = reader.ReadUInt16(),
                Action = (QuestNPCMobAction)reader.ReadByte(),
                Count = reader.ReadByte()
            };
        }
    }
}
