/*
 * Holds one quest action and reads it from a binary quest record.
 */
using System.IO;

namespace REDLib.Quests
{
    /// <summary>A quest action: if something happens to IfTarget, do ThenType to ThenTarget with a chance of ThenPercent / 10000.</summary>
    public class QuestAction
    {
        public QuestActionIfType IfType { get; set; }
        public uint IfTarget { get; set; }
        public QuestActionThenType ThenType { get; set; }
        public uint ThenTarget { get; set; }
        public ushort ThenPercent { get; set; }
        public byte ThenMinCount { get; set; }
        public byte ThenMaxCount { get; set; }

        internal static QuestAction Read(BinaryReader reader)
        {
            // Reads 14 bytes in this fixed order: 1-byte if type, 4-byte if target, 1-byte then
            // type, 4-byte then target, 2-byte percent, then the min and max count bytes; the enum
            // casts keep any byte value, even one the enum does not define.
            return new QuestAction
            {
                IfType = (QuestActionIfType)reader.ReadByte(),
                IfTarget = reader.ReadUInt32(),
                ThenType = (QuestActionThenType)reader.ReadByte(),
                ThenTarget = reader.ReadUInt32(),
                ThenPercent = reader.ReadUInt16(),
                ThenMinCount = reader.ReadByte(),
                ThenMaxCount = reader.ReadByte()
            };
        }
    }
}
