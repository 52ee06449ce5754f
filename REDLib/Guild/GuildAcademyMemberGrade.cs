/*
 * Grade of an academy trainee, held in GuildAcademyMember.Grade.
 */
namespace REDLib.Guild
{
    public enum GuildAcademyMemberGrade
    {
    }
}
