/*
 * Type of KingdomQuest.DemandGender; it names no members, so its values are plain ints.
 */
namespace REDLib.KQ
{
    public enum KQGender
    {
    }
}
