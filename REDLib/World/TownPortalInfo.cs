using REDLib.Mathematics;

namespace REDLib.World
{
    /// <summary>A row of TownPortal.shn: where a town portal scroll sends its user.</summary>
    public class TownPortalInfo
    {
        public string MapIndx { get; set; }
        public Vector2 Location { get; set; }
    }
}
