/*
 * Kinds of activity a skill action performs, stored as a uint.
 */
namespace REDLib.Skills
{
    public enum ActionActivityType : uint
    {
        AttackType = 0,
        SkillGroupType = 1,
        HpChange = 2,
        StateChange = 3
    }
}
