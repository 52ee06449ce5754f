/*
 * Equipment box cells of the two weapons, checked by GetEquipMessage.
 */
namespace REDLib.GameObjects.Items
{
    public enum EquippedPosition : byte
    {
        LHWeapon = 10,
        RHWeapon = 12
    }
}
