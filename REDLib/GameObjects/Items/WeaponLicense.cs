namespace REDLib.GameObjects.Items
{
    /// <summary>A weapon title licence: the mob it counts and how many of it the weapon has killed.</summary>
    public class WeaponLicense
    {
        public WeaponLicense(byte level, ushort mobID, uint killCount)
        {
            Level = level;
            MobID = mobID;
            KillCount = killCount;
        }

        public byte Level { get; set; }
        public ushort MobID { get; set; }
        public uint KillCount { get; set; }
    }
}
