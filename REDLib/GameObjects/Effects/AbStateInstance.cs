namespace REDLib.GameObjects.Effects
{
    /// <summary>An abstate set on a game object: who set it, how strong it is and how long it still lasts (ms).</summary>
    public class AbStateInstance
    {
        public AbState AbState { get; set; }
        public GameObject Owner { get; set; }
        public GameObject Caster { get; set; }
        public int Strength { get; set; }
        public long KeepTime { get; set; }
        public long LastUpdateTime { get; set; }
    }
}
