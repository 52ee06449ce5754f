using REDLib.Collections;

namespace REDLib.GameObjects.Mobs
{
    /// <summary>A row of World/MobChat.txt: the odds (0..1) that a mob says one of its lines.</summary>
    public class MobChat
    {
        public double Rate { get; set; }
        public FastList<string> Scripts { get; } = new FastList<string>();
    }
}
