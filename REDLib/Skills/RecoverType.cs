/*
 * Recovery kinds: flat HP or SP up or down, or a percent of maximum HP or SP.
 */
namespace REDLib.Skills
{
    public enum RecoverType : uint
    {
        HpUp = 0,
        HpDown = 1,
        SpUp = 2,
        SpDown = 3,
        PercentMaxHpUp = 4,
        PercentMaxHpDown = 5,
        PercentMaxSpUp = 6,
        PercentMaxSpDown = 7
    }
}
