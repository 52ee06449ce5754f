/*
 * Decodes a quest reward's eight bytes into typed fields, using the layout of its reward type;
 * only that type's fields are set and the others stay zero.
 */
using System;
using System.IO;

namespace REDLib.Quests
{
    /// <summary>The 8-byte value of a quest reward, read the way its reward type lays it out.</summary>
    public class QuestRewardValue
    {
        public const int Size = 8;

        public long EXP { get; set; }
        public long Money { get; set; }
        public int Fame { get; set; }
        public ushort ItemID { get; set; }
        public ushort ItemLot { get; set; }
        public ushort AbStateID { get; set; }
        public ushort AbStateStrength { get; set; }
        public uint AbStateKeepTime { get; set; }

        internal static QuestRewardValue Read(QuestRewardType type, byte[] data)
        {
            // This check runs for every type, so a short array throws EndOfStreamException even
            // when the type would read fewer bytes.
            if (data.Length < Size)
                throw new EndOfStreamException("Quest reward value is cut short");

            var value = new QuestRewardValue();
            // An undefined type matches no case and returns a value with every field zero.
            switch (type)
            {
                case QuestRewardType.EXP:
                    value.EXP = BitConverter.ToInt64(data, 0);
                    break;
                case QuestRewardType.MONEY:
                    value.Money = BitConverter.ToInt64(data, 0);
                    break;
                case QuestRewardType.FAME:
                    value.Fame = BitConverter.ToInt32(data, 0);
                    break;
                // Bytes 4-7 are not read for items.
                case QuestRewardType.ITEM:
                    value.ItemID = BitConverter.ToUInt16(data, 0);
                    value.ItemLot = BitConverter.ToUInt16(data, 2);
                    break;
                // Bytes 0-1 hold the ID, 2-3 the strength and 4-7 the keep time, read in the
                // machine's byte order.
                case QuestRewardType.ABSTATE:
                    value.AbStateID = BitConverter.ToUInt16(data, 0);
                    value.AbStateStrength = BitConverter.ToUInt16(data, 2);
                    value.AbStateKeepTime = BitConverter.ToUInt32(data, 4);
                    break;
            }

            return value;
        }
    }
}
