namespace REDLib.Skills
{
    /// <summary>A special effect of a skill or sub abstate: whether the row has it and its value (set by name when the data loads).</summary>
    public class SpecialValue
    {
        public bool Exists { get; set; }
        public int Value { get; set; }
    }
}
