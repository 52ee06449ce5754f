using REDLib.GameObjects;

namespace REDLib.Skills
{
    /// <summary>An active skill as someone has it: its level, experience, cool time, empowerment and its worked-out damage.</summary>
    public class ActiveSkillInstance
    {
        public ActiveSkillInstance(ActiveSkill activeSkill)
        {
            ActiveSkill = activeSkill;
        }

        public ActiveSkill ActiveSkill { get; set; }
        public GameObjectStats Stats { get; } = new GameObjectStats();

        public byte Level { get; set; }
        public int EXP { get; set; }
        public long WriteTime { get; set; }
        public int RemainingCoolTime { get; set; }

        public byte EmpowerPower { get; set; }
        public byte EmpowerSP { get; set; }
        public byte EmpowerKeepTime { get; set; }
        public byte EmpowerCoolTime { get; set; }
    }
}
