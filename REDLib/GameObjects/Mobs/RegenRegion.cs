namespace REDLib.GameObjects.Mobs
{
    /// <summary>The area of a regen group: a circle, or a turned rectangle.</summary>
    public class RegenRegion
    {
        public CircularRegion Circular { get; set; }
        public RectangularRegion Rectangular { get; set; }
    }
}
