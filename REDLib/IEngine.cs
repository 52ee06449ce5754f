namespace REDLib
{
    /// <summary>A part of the server's loop; Main is given the time in milliseconds on each turn.</summary>
    public interface IEngine
    {
        void Main(long now);
    }
}
