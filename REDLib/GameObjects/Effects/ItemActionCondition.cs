using REDLib.Skills;

namespace REDLib.GameObjects.Effects
{
    /// <summary>When an item action fires (ItemActionCondition.shn): subject, object, activity, odds in thousandths and range.</summary>
    public class ItemActionCondition
    {
        public ushort ID { get; set; }
        public ActionTargetType SubjectTarget { get; set; }
        public uint SubjectTargetValue { get; set; }
        public ActionTargetType ObjectTarget { get; set; }
        public uint ObjectTargetValue { get; set; }
        public ActionActivityType ConditionActivity { get; set; }
        public uint ConditionActivityValue { get; set; }
        public ushort ActivityRate { get; set; }
        public ushort Range { get; set; }
    }
}
