using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>ItemDropGroup.txt row: the items one drop may be and how many of it.</summary>
    public class ItemDropGroup
    {
        public string IndxName { get; set; }
        public short MinQtty { get; set; }
        public short MaxQtty { get; set; }
        public FastList<Item> Items { get; } = new FastList<Item>();
    }
}
