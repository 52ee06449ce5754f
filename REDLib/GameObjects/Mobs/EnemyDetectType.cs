/*
 * Byte-backed detect types for a mob; Mob.DetectType holds one.
 */
namespace REDLib.GameObjects.Mobs
{
    public enum EnemyDetectType : byte
    {
        DETECT_NONE = 0,
        DETECT_PASSIVE = 1,
        DETECT_AGGRESSIVE = 2
    }
}
