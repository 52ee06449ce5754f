namespace REDLib.GameObjects
{
    /// <summary>Something attached to a game object that the engine ticks until its duration (-1: forever) runs out.</summary>
    public interface IGameComponent
    {
        long AddTime { get; set; }
        long Duration { get; set; }
        GameObject Object { get; set; }
        void Main(long now);
    }
}
