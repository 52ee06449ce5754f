using REDLib.Mathematics;

namespace REDLib.GameObjects
{
    /// <summary>Where a moving object is heading, and when (ms) it set out.</summary>
    public class Movement
    {
        public Vector2 Destination { get; set; }
        public long BaseTime { get; set; }
    }
}
