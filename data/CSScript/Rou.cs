// Roumen's map script: compiled when the map is loaded; its main runs on each turn of the server's loop.
// On its first turn it builds a door east of the square.
using REDLib.Debugging;

namespace Rou
{
    public class Rou : ZoneServer.Scripting.CSScript
    {
        private long LastLog = -60000;
        private bool DoorBuilt;

        public override void main(long now)
        {
            if (!DoorBuilt)
            {
                DoorBuilt = true;
                DoorBuild("Door", 560, 500, 90, 100, "");
            }

            if (now - LastLog < 60000)
                return;

            LastLog = now;
            Log.Print("Rou", "the town's C# script runs");
        }
    }
}
