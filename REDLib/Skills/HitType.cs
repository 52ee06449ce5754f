/*
 * Physical or magical hit; Magic is an alias for Magical.
 */
namespace REDLib.Skills
{
    public enum HitType : byte
    {
        Physical = 0,
        Magical = 1,
        Magic = Magical
    }
}
