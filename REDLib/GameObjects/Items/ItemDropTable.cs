using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>A mob's drop table (ItemDropTable.txt): its cen drop and the groups it rolls.</summary>
    public class ItemDropTable
    {
        public byte MinLevel { get; set; }
        public byte MaxLevel { get; set; }
        public int MinCen { get; set; }
        public int MaxCen { get; set; }
        public double CenRate { get; set; }
        public FastList<TableDropItem> DropItems { get; } = new FastList<TableDropItem>();
    }
}
