/*
 * Has no named members, so AbState.DispelIndex holds only raw numbers.
 */
namespace REDLib.GameObjects.Effects
{
    public enum DispelAttr : uint
    {
    }
}
