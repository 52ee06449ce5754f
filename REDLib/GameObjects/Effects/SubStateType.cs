/*
 * Kinds of sub state; GameObject.AddKeepTime matches SubAbState.Type against one of these to
 * lengthen the abstates that hold it.
 */
namespace REDLib.GameObjects.Effects
{
    public enum SubStateType : uint
    {
        Fire = 1,
        Poison = 2,
        EnchantStrength = 3,
        EnchantConstitution = 4,
        EnchantDexterity = 5,
        EnchantIntell = 6,
        EnchantSpirit = 7,
        EnchantLuck = 8,
        EnchantPhysicalAttack = 9,
        EnchantMagicalAttack = 10
    }
}
