/*
 * Grade of a collectable card, as held in Card.Grade.
 */
namespace REDLib.CollectCard
{
    public enum CardGrade
    {
    }
}
