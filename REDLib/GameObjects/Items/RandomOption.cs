using REDLib.Mathematics;

namespace REDLib.GameObjects.Items
{
    /// <summary>One random option of a group (RandomOption.shn): its value range and its chance in 1/1000.</summary>
    public class RandomOption
    {
        public MinMax<int, int> Values { get; set; }
        public int DropRate { get; set; }
    }
}
