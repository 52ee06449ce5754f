namespace REDLib.Scenario
{
    /// <summary>Minimap icons a map script names by string.</summary>
    public enum MiniMapIconType : byte
    {
    }
}
