namespace REDLib.GameObjects.Items
{
    /// <summary>The high byte of an item cell as the client sends it: the InventoryType shifted left by 2.</summary>
    public enum ItemState : byte
    {
        Equip = InventoryType.Equip << 2,
        Equipped = Equip,

        Item = InventoryType.ItemBag << 2,
        IS000 = Item,
        DELETE = Item,
        DeleteCopied = Item,

        GuildStorage = InventoryType.GuildStorage << 2
    }
}
