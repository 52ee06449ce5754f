namespace REDLib.GameObjects.Mobs
{
    /// <summary>A rectangle of half-width Width and half-height Height, turned by an angle given as its cosine and sine times 1024.</summary>
    public class RectangularRegion
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int CosD1024 { get; set; }
        public int SinD1024 { get; set; }
    }
}
