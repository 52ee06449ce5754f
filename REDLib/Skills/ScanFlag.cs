/*
 * Whom a scan includes: everyone, party members only, or enemies only.
 */
namespace REDLib.Skills
{
    public enum ScanFlag
    {
        Everyone = 0,
        PartyMemberOnly = 1,
        EnemyOnly = 2
    }
}
