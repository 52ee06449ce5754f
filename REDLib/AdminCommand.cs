namespace REDLib
{
    /// <summary>An admin command of AdminLvSet.shn: the level it needs and the method that carries it out.</summary>
    public class AdminCommand
    {
        public string Name { get; set; }
        public byte AdminLevel { get; set; }
        public AdminCommandDelegate Callback { get; set; }
    }
}
