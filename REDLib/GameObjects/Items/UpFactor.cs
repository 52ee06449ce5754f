namespace REDLib.GameObjects.Items
{
    /// <summary>UpgradeInfo UpFactor column: which stats an upgrade raises.</summary>
    public enum UpFactor : uint
    {
        Offensive = 0,
        Defensive = 1,
        MagicalOffense = 2,
        MagicDefense = 3,
        OffDef = 4
    }
}
