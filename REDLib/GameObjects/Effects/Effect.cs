namespace REDLib.GameObjects.Effects
{
    /// <summary>A visual effect a map script plays at a place (NC_BRIEFINFO_EFFECTBLAST_CMD).</summary>
    public class Effect : GameObject
    {
        public Effect() : base(GameObjectType.Effect)
        {
        }

        public string Name { get; set; }
        public ushort _Detach { get; set; }
        public ushort Scale { get; set; }
    }
}
