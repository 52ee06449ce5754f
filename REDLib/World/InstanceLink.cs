using REDLib.Platform;

namespace REDLib.World
{
    /// <summary>The instance of a map a link told by the world manager leads to, kept for a short while.</summary>
    public class InstanceLink
    {
        public InstanceLink(int handle, byte mode)
        {
            Handle = handle;
            Mode = mode;
            InitTime = Time.Milliseconds();
        }

        public int Handle { get; }
        public byte Mode { get; }
        public long InitTime { get; }
    }
}
