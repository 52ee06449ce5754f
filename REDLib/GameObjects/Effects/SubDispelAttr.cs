/*
 * No named members, so AbState.SubDispelIndex holds only raw numbers.
 */
namespace REDLib.GameObjects.Effects
{
    public enum SubDispelAttr : uint
    {
    }
}
