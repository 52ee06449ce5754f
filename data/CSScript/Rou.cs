// Roumen's map script: compiled when the map is loaded; its main runs on each turn of the server's loop.
using REDLib.Debugging;

namespace Rou
{
    public class Rou : ZoneServer.Scripting.CSScript
    {
        private long LastLog = -60000;

        public override void main(long now)
        {
            if (now - LastLog < 60000)
                return;

            LastLog = now;
            Log.Print("Rou", "the town's C# script runs");
        }
    }
}
