/*
 * Gives byte numbers to stats, with every member's value set explicitly and gaps at 5 and 19.
 * Because each value is fixed, moving or adding members does not change what any existing member
 * is worth.
 */
namespace REDLib.GameObjects
{
    /// <summary>The parameters a parameter change tells the client about.</summary>
    public enum StatType : byte
    {
        STR = 0,
        END = 1,
        DEX = 2,
        INT = 3,
        SPR = 4,
        MinDmg = 6,
        MaxDmg = 7,
        Def = 8,
        Aim = 9,
        Evasion = 10,
        MinMDmg = 11,
        MaxMDmg = 12,
        MDef = 13,
        HP = 14,
        SP = 15,
        LP = 16,
        FreeSTR = 17,
        FreeEND = 18,
        FreeINT = 20,
        FreeSPR = 21,
        CriticalRate = 22,
        CalRate = 23,
        WastingRate = 24,
        ScoreRate = 25,
        JPRate = 26,
        ItemLevel = 27
    }
}
