namespace REDLib.GameObjects.Characters
{
    /// <summary>Why NC_CHAR_LOGINFAIL_ACK refuses a character.</summary>
    public enum CharLoginFailedErrorCode : ushort
    {
        CHAR_NOT_EXIST = 1
    }
}
