namespace REDLib.Skills
{
    /// <summary>A passive skill as PassiveSkill.shn describes it.</summary>
    public class PassiveSkill
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public string Name { get; set; }
    }
}
