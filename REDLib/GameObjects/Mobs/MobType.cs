/*
 * Byte-backed mob types numbered 1 to 5; Mob.Type holds one.
 */
namespace REDLib.GameObjects.Mobs
{
    public enum MobType : byte
    {
        MINING_DATA = 1,
        MINING_DATA_B = 2,
        GATHER_DATA = 3,
        GATHER_DATA_B = 4,
        FISHING_DATA = 5
    }
}
