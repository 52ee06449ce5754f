namespace REDLib.World
{
    /// <summary>Where a map can be walked, from its .shbd (move blocks) and .shab (attack blocks): one bit per cell, set = blocked.</summary>
    public class BlockInfo
    {
        /// <summary>Bytes in one row.</summary>
        public int ShortWidth { get; set; }

        /// <summary>Cells in one row (8 per byte).</summary>
        public int Width { get; set; }

        /// <summary>Rows.</summary>
        public int Height { get; set; }

        public int ShortBlockCount => ShortWidth * Height;

        public byte[] MoveBlockBytes { get; set; }
        public byte[] AttackBlockBytes { get; set; }

        /// <summary>True when the cell at the map coordinates can be walked; a map without block info can be walked everywhere.</summary>
        public bool BlockCheck(double x, double y)
        {
            var blocks = MoveBlockBytes;
            if (blocks == null || ShortWidth <= 0 || Height <= 0)
                return true;

            if (x < 0 || y < 0)
                return false;

            int cellX = (int)x;
            int cellY = (int)y;
            if (cellX >= ShortWidth * 8 || cellY >= Height)
                return false;

            int index = cellY * ShortWidth + (cellX >> 3);
            if (index >= blocks.Length)
                return false;

            return (blocks[index] & (1 << (cellX & 7))) == 0;
        }
    }
}
