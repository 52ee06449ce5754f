namespace REDLib.GameObjects.Items
{
    /// <summary>Inventory box as the client protocol numbers it (the high 6 bits of an item cell; the forks' aliases share a value).</summary>
    public enum InventoryType : byte
    {
        Storage = 6,
        Account = Storage,

        Equip = 8,
        Equipped = Equip,
        PlayerEquipment = Equip,
        Wear = Equip,

        ItemBag = 9,
        INVEN = ItemBag,
        Inventory = ItemBag,
        PlayerInventory = ItemBag,
        Normal = ItemBag,
        Sell = ItemBag,
        Quest = ItemBag,
        // collection cards are registered from the bag, and a collection's reward goes there
        CardCollection = ItemBag,
        Card = ItemBag,

        GuildStorage = 10,
        Guild = GuildStorage,

        MiniHouse = 12,
        PlayerHousingItems = MiniHouse,
        Premium = MiniHouse,

        RewardBag = 13,
        Cash = RewardBag,

        TEMP_INVEN = 14,
        TimeLimit = TEMP_INVEN,

        PlayerTeleportItems = 15,

        Trading = 16,

        SkillDecks = 18
    }
}
