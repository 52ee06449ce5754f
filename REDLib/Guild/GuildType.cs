/*
 * Guild type enum that names no members, so its values are plain ints.
 */
namespace REDLib.Guild
{
    public enum GuildType
    {
    }
}
