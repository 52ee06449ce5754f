namespace REDLib.World
{
    /// <summary>A recall point of World/RecallCoord.txt.</summary>
    public class RecallCoord
    {
        public string MapIndx { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
