namespace REDLib.Skills
{
    /// <summary>An abstate a skill may set on its target: its strength and its odds in thousandths.</summary>
    public class SkillAbState
    {
        public string IndxName { get; set; }
        public int Strength { get; set; }
        public int SuccessRate { get; set; }
    }
}
