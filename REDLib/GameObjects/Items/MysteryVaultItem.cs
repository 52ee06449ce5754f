using REDLib.GameObjects.Characters;

namespace REDLib.GameObjects.Items
{
    /// <summary>One prize of a mystery vault: the item, how many, for which classes, its rate and group.</summary>
    public class MysteryVaultItem
    {
        public ChrClassType ClassType { get; set; }
        public Item Item { get; set; }
        public byte Lot { get; set; }
        public ushort Rate { get; set; }
        public byte Group { get; set; }
    }
}
