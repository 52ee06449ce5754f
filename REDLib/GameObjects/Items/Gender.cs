namespace REDLib.GameObjects.Items
{
    /// <summary>A character's gender as the database and the client store it.</summary>
    public enum Gender : byte
    {
    }
}
