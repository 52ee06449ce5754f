/*
 * Bit flags for an attack's outcome; Skill | Magic | Critical gives 42.
 */
namespace REDLib.Skills
{
    [System.Flags]
    public enum AttackType : uint
    {
        Normal = 1,
        Skill = 2,
        Physical = 4,
        Magic = 8,
        Miss = 16,
        Critical = 32,
        Block = 64
    }
}
