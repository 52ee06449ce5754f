namespace REDLib.Battle
{
    /// <summary>Which choices the dead menu (NC_CHAR_DEADMENU_CMD) offers.</summary>
    public enum DeadMenuType : byte
    {
        DeathOptions
    }
}
