namespace REDLib.GameObjects.NPC
{
    /// <summary>An NPC's role; the upper-case names are the Role column of World/NPC.txt (parsed upper-cased).</summary>
    public enum NPCRole
    {
        NORMAL = 0,
        ITEM = 1,
        SHOP = ITEM,
        Shop = ITEM,
        BANK = 2,
        Storage = BANK,
        Seal = 4,
        WTExchanger = 5,
        Nativity = 6,
        Papitto = 7,
        OptionRngNpc = 8,
        PartyFieldGate = 9,
        SoloFieldGate = 10,
        GreenWhaleBuilding = 11,
        FieldGateWithQuest = 12,
        /// <summary>A gate to its LinkTable map: asks, as a field gate does, whether to go there.</summary>
        GATE = SoloFieldGate
    }
}
