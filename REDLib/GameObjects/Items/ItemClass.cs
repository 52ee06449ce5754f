/*
 * Item class values the code matches on, such as the two card classes IsCard checks; Licence,
 * License and Package share one value.
 */
namespace REDLib.GameObjects.Items
{
    /// <summary>ItemInfo Class column (ItemClassEnum).</summary>
    public enum ItemClass : byte
    {
        Jewelry = 4,
        Weapon = 5,
        Mace = 6,
        Shield = 7,
        EnchantGem = 14,
        Licence = 16,
        License = Licence,
        Package = Licence,
        Mover = 23,
        ConvergenceWeapon = 26,
        ClosedCard = 30,
        OpenCard = 31,
        SocketGem = 34
    }
}
