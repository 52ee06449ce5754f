/*
 * Numbers skill effect kinds as uint values; None is zero.
 */
namespace REDLib.Skills
{
    public enum SkillEffectType : uint
    {
        None = 0,
        ThrowPc = 1,
        PullMe = 2
    }
}
