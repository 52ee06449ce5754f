namespace REDLib.GameObjects.Effects
{
    /// <summary>What a skill demands of the caster's weapon (ActiveSkill.shn DemandType).</summary>
    public enum DemandType : byte
    {
    }
}
