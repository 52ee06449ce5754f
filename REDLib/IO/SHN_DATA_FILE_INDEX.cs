namespace REDLib.IO
{
    public enum SHN_DATA_FILE_INDEX
    {
    }
}
