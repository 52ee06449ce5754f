namespace REDLib
{
    /// <summary>Fixed string lengths of the protocol: a character name, a map's identifier, an item's index name.</summary>
    public static class Constants
    {
        public const int NAME_LENGTH = 20;
        public const int IDENTIFIER_LENGTH = 12;
        public const int ITEM_NAME_LENGTH = 32;
    }
}
