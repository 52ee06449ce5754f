/*
 * Holds the int radius of a circular regen area.
 */
namespace REDLib.GameObjects.Mobs
{
    public class CircularRegion
    {
        public int Radius { get; set; }
    }
}
