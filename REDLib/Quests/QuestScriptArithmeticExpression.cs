namespace REDLib.Quests
{
    /// <summary>The comparison of a quest script IF line (==, !=, &lt;, &gt;, &lt;=, &gt;=).</summary>
    public enum QuestScriptArithmeticExpression
    {
        NULL = 0,
        EQUAL,
        NOT_EQUAL,
        LESS,
        MORE,
        LESS_EQUAL,
        MORE_EQUAL
    }
}
