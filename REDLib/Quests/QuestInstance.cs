using REDLib.GameObjects.Characters;

namespace REDLib.Quests
{
    /// <summary>A character's own copy of a quest: its status, times, kill counts and running script.</summary>
    public class QuestInstance
    {
        public Quest Quest { get; set; }
        public Character Character { get; set; }
        public QuestStatus Status { get; set; } = QuestStatus.AVAILABLE;
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public int RepeatCount { get; set; }
        public byte Step { get; set; }
        public byte[] NPCMobCount { get; set; } = new byte[QuestEndCondition.MaxNPCMobs];
        public ushort RunningTime { get; set; }
        /// <summary>Index in Quest.Rewards of the reward the player picked; -1 while none is picked.</summary>
        public int SelectedReward { get; set; } = -1;
        public bool WaitResult { get; set; }
        public QuestScriptParser ScriptParser { get; set; }

        public QuestInstance(Quest quest, Character character)
        {
            Quest = quest;
            Character = character;
        }
    }
}
