using System.IO;

namespace REDLib.Quests
{
    /// <summary>One reward of a quest: given always, or only when the player selected it.</summary>
    public class QuestReward
    {
        public QuestRewardUse Use { get; set; }
        public QuestRewardType Type { get; set; }
        public QuestRewardValue Value { get; set; } = new QuestRewardValue();

        internal static QuestReward Read(BinaryReader reader)
        {
            var reward = new QuestReward
            {
                Use = (QuestRewardUse)reader.ReadUInt16(),
                Type = (QuestRewardType)reader.ReadUInt16()
            };
            reward.Value = QuestRewardValue.Read(reward.Type, reader.ReadBytes(QuestRewardValue.Size));
            return reward;
        }
    }
}
