namespace REDLib.CharacterTitles
{
    /// <summary>The state of an owned title element: worn or not.</summary>
    public enum CT_ELEMENT_VALUE : long
    {
        Inactive = 0,
        Active = 1
    }
}
