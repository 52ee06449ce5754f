/*
 * Dismissal state of a guild, held in Guild.DismissStatus.
 */
namespace REDLib.Guild
{
    public enum GuildDismissStatus
    {
    }
}
