using REDLib.GameObjects;

namespace REDLib.World
{
    /// <summary>A LinkTable row: the map and place a gate argument leads to.</summary>
    public class MapLinkGate
    {
        public string Argument { get; set; }
        public string MapIndx { get; set; }
        public Position Position { get; set; }
    }
}
