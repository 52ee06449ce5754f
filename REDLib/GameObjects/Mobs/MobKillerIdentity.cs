namespace REDLib.GameObjects.Mobs
{
    /// <summary>Who may kill a mob (the columns of MobKillAble.shn).</summary>
    public enum MobKillerIdentity
    {
        Character = 0
    }
}
