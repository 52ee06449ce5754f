namespace REDLib.GameObjects.Mobs
{
    /// <summary>A mob's mood; the names are the table names of World/MobChat.txt.</summary>
    public enum MobState
    {
        PEACEFUL = 0,
        COMBAT = 1,
        DEAD = 2
    }
}
