namespace REDLib.GameObjects.Items
{
    /// <summary>ItemUseEffect.shn effect type (values per mille for the Percent kinds); EndBit marks an unused column pair.</summary>
    public enum UseEffectType : byte
    {
        HpUp = 0,
        SpUp = 1,
        PercentMaxHpUp = 2,
        PercentMaxSpUp = 3,
        EndBit = 255
    }
}
