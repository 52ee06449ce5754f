/*
 * Reads who may start a quest from a binary quest record, where each value follows a flag byte
 * read as a bool.
 */
using System.IO;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;

namespace REDLib.Quests
{
    /// <summary>Who may start a quest, and at which NPC.</summary>
    public class QuestStartCondition
    {
        /// <summary>
        /// Levels are single bytes, so MinLevel and MaxLevel range from 0 to 255.
        /// </summary>
        public bool RequiresLevel { get; set; }
        public byte MinLevel { get; set; }
        public byte MaxLevel { get; set; }
        public bool RequiresNPC { get; set; }
        public ushort NPCID { get; set; }
        public bool RequiresQuest { get; set; }
        public ushort QuestID { get; set; }
        public bool RequiresClass { get; set; }
        public CharacterClass Class { get; set; }
        public bool RequiresGender { get; set; }
        public Gender Gender { get; set; }

        internal static QuestStartCondition Read(BinaryReader reader)
        {
            // Reads 13 bytes in this order: level flag, min and max level, NPC flag and 2-byte NPC
            // ID, quest flag and 2-byte quest ID, class flag and class, gender flag and gender;
            // any nonzero flag byte is true, and the enum casts keep values the enums do not
            // define.
            return new QuestStartCondition
            {
                RequiresLevel = reader.ReadByte() != 0,
                MinLevel = reader.ReadByte(),
                MaxLevel = reader.ReadByte(),
                RequiresNPC = reader.ReadByte() != 0,
                NPCID = reader.ReadUInt16(),
                RequiresQuest = reader.ReadByte() != 0,
                QuestID = reader.ReadUInt16(),
                RequiresClass = reader.ReadByte() != 0,
                Class = (CharacterClass)reader.ReadByte(),
                RequiresGender = reader.ReadByte() != 0,
                Gender = (Gender)reader.ReadByte()
            };
        }
    }
}
