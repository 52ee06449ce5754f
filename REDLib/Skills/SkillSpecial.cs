namespace REDLib.Skills
{
    /// <summary>Special effects of ActiveSkill.shn; each name without SS_ is a property of ActiveSkill.</summary>
    public enum SkillSpecial : uint
    {
        SS_HEALAMOUNT = 1,
        SS_REVIVAL = 2,
        SS_WARPING = 3,
        SS_HPCONVERTSP = 4,
        SS_MANABURN = 5,
        SS_FIRETIMEADD = 6,
        SS_CURSETIMEADD = 7,
        SS_POSIONTIMEADD = 8,
        SS_MAGICFIELD_TICK = 9,
        SS_MAGICFIELD_KEEP = 10
    }
}
