/*
 * Byte-backed marker a MobInstance keeps in Flag: None, WARP or Boss.
 */
namespace REDLib.GameObjects.Mobs
{
    public enum MobFlag : byte
    {
        None = 0,
        WARP = 1,
        Boss = 2
    }
}
