namespace REDLib.Skills
{
    /// <summary>Flags of one target in NC_BAT_SKILLBASH_HIT_DAMAGE_CMD for an HP change made without a cast skill.</summary>
    [System.Flags]
    public enum SkillFlag : ushort
    {
        /// <summary>HP lost: shown as damage.</summary>
        ClientDeath = 0x0001,

        /// <summary>HP won back: shown as a heal.</summary>
        DamageRecovery = 0x0010
    }
}
