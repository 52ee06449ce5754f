namespace REDLib.GameObjects.Effects
{
    /// <summary>The abstate index of AbState.shn (what kind of state an abstate is).</summary>
    public enum ABSTATEINDEX : uint
    {
        CantCast = 1,
        FAKE_DEAD = 2
    }
}
