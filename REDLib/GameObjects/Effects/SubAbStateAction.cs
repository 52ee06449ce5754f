namespace REDLib.GameObjects.Effects
{
    /// <summary>Action of a SubAbState.shn row; each name without SAA_ is a property of SubAbState. The Tick ones give or take
    /// HP/SP every TickInterval ms, the others add to the current stat of that name.</summary>
    public enum SubAbStateAction : uint
    {
        SAA_TickHP = 1,
        SAA_TickSP = 2,
        SAA_TickInterval = 3,
        SAA_STR = 4,
        SAA_END = 5,
        SAA_DEX = 6,
        SAA_INT = 7,
        SAA_SPR = 8,
        SAA_MinDmg = 9,
        SAA_MaxDmg = 10,
        SAA_MinMDmg = 11,
        SAA_MaxMDmg = 12,
        SAA_Def = 13,
        SAA_MDef = 14,
        SAA_Aim = 15,
        SAA_Evasion = 16,
        SAA_MaxHP = 17,
        SAA_MaxSP = 18,
        SAA_WalkSpeed = 19,
        SAA_RunSpeed = 20,
        SAA_AttackSpeed = 21
    }
}
