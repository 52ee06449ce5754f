namespace REDLib.Quests
{
    /// <summary>What finishes a quest: NPCs/mobs to kill or visit (at most 5, one count byte each) and items to bring.</summary>
    public class QuestEndCondition
    {
        public const int MaxNPCMobs = 5;

        public QuestNPCMob[] NPCMobs { get; set; } = new QuestNPCMob[0];
        public QuestItem[] Items { get; set; } = new QuestItem[0];
    }
}
