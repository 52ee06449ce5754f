namespace REDLib.KQ
{
    /// <summary>A player the world manager put into a kingdom quest, and the team it plays for.</summary>
    public class KQPlayer
    {
        public string Name { get; set; }
        public KQTeamType TeamType { get; set; }
    }
}
