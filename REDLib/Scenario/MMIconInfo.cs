using REDLib.Mathematics;

namespace REDLib.Scenario
{
    /// <summary>One mark a map script puts on the client's minimap (NC_SCENARIO_MAPMARK_CMD).</summary>
    public class MMIconInfo
    {
        public ushort Group { get; set; }
        public Vector2 Location { get; set; }
        public int KeepTime { get; set; }
        public byte MapIcon { get; set; }
    }
}
