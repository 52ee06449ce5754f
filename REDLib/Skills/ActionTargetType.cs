/*
 * Kinds of target a skill action applies to, stored as a uint.
 */
namespace REDLib.Skills
{
    public enum ActionTargetType : uint
    {
        TargetType = 0,
        PlayerType = 1,
        MonsterType = 2
    }
}
