namespace REDLib.GameObjects
{
    /// <summary>Which kind of brief info a packet carries.</summary>
    public enum PacketVariant : byte
    {
        Char = 0
    }
}
