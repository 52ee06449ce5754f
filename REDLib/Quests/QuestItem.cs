using System.IO;

namespace REDLib.Quests
{
    /// <summary>An item (and how many) a quest's end condition asks for in the quest inventory.</summary>
    public class QuestItem
    {
        public bool IsRequired { get; set; }
        public ushort ID { get; set; }
        public byte Lot { get; set; }

        internal static QuestItem Read(BinaryReader reader)
        {
            return new QuestItem
            {
                IsRequired = reader.ReadByte() != 0,
                ID = reader.ReadUInt16(),
                Lot = reader.ReadByte()
            };
        }
    }
}
