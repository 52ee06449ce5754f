namespace REDLib
{
    /// <summary>The answer NC_MAP_TOWNPORTAL_ACK carries.</summary>
    public enum TownPortalErrorCode : ushort
    {
        Success = 0,
    }
}
