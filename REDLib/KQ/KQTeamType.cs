/*
 * Type of KQPlayer.TeamType; it names no members, so its values are plain ints.
 */
namespace REDLib.KQ
{
    public enum KQTeamType
    {
    }
}
