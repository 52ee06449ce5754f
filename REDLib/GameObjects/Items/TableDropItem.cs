namespace REDLib.GameObjects.Items
{
    /// <summary>One roll of a drop table: a drop group and its chance (1.0 = 100 %).</summary>
    public class TableDropItem
    {
        public ItemDropGroup DropGroup { get; set; }
        public double DropRate { get; set; }
    }
}
