namespace REDLib
{
    /// <summary>The kinds of events sent to the game log server.</summary>
    public enum GameLogType : ushort
    {
        CREATE_CHAR = 1,
        USER_AT_FIELD = 2,
        BUY_ITEM_FROM_NPC = 3,
        SELL_ITEM_TO_NPC = 4,
        ItemDrop = 5,
        GAME_LOG_TYPE_ITEM_DROP = ItemDrop,
        ItemUse = 6,
        ItemTradeSplit = 7
    }
}
