/*
 * Uint-backed grade of a mob kind, held in Mob.Grade.
 */
namespace REDLib.GameObjects.Mobs
{
    public enum MobGradeType : uint
    {
    }
}
