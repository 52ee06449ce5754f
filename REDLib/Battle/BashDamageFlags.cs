/*
 * Bit flags for how a hit landed; values combine with bitwise OR.
 */
namespace REDLib.Battle
{
    [System.Flags]
    public enum BashDamageFlags : ushort
    {
        None = 0,
        Critical = 1,
        Miss = 4,
        ShieldBlock = 8
    }
}
