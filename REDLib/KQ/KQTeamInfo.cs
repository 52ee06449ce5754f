using REDLib.Mathematics;

namespace REDLib.KQ
{
    /// <summary>A row of KQTeam.shn: how a kingdom quest splits players into a red and a blue team, and where each spawns.</summary>
    public class KQTeamInfo
    {
        public byte MaxMemberGap { get; set; }
        public bool IsTeamPVP { get; set; }
        public KQTeamDivideType DivideType { get; set; }
        public Vector2 RedRegen { get; set; }
        public Vector2 BlueRegen { get; set; }
    }
}
