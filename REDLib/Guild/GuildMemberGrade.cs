/*
 * Byte-backed enum of guild member grades, naming Master as zero.
 */
namespace REDLib.Guild
{
    public enum GuildMemberGrade : byte
    {
        Master = 0
    }
}
