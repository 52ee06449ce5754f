namespace REDLib.GameObjects.Characters
{
    /// <summary>One stat and its new value, as NC_CHAR_CHANGEPARAMCHANGE_CMD lists them.</summary>
    public class ParameterChange
    {
        public StatType Type { get; set; }

        public int Value { get; set; }

        public ParameterChange(StatType type, int value)
        {
            Type = type;
            Value = value;
        }
    }
}
