namespace REDLib.Skills
{
    /// <summary>Whom a skill or an item action aims at (ActiveSkill.First/Last, ItemActionCondition target values).</summary>
    public enum TargetType : uint
    {
        ME = 0,
        ONLYONE = 1,
        ALLPARTY = 2,
        ENEMY = 3,
        OTHER = 4,
        Target = 5,
        SELF = ME,
        Me = ME,
        Enemy = ENEMY,
        OtherPlayer = OTHER
    }
}
