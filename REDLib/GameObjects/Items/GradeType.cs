namespace REDLib.GameObjects.Items
{
    /// <summary>ItemInfo.shn item grade type (normal, named, ...); keys the socket rates.</summary>
    public enum GradeType : byte
    {
    }
}
