/*
 * Advances each movement controller by the real time since the previous call, in seconds.
 * LastMoveCall is static state that is updated after all controllers have run.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Platform;
using ZoneServer.Controllers;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class MoveEngine : IEngine
    {
        public static volatile FastList<MoveController> MoveControllers = new FastList<MoveController>();

        /// <summary>
        /// Starts at 0, so on the first call the elapsed time is the whole clock value. For
        /// example, now 5000 gives 5.0 seconds.
        /// </summary>
        private static long LastMoveCall = 0;

        public void Main(long now)
        {
            for (int x = MoveControllers.UpperBound; x >= 0; x--)
            {
                // Every controller receives the same elapsed value for this call. Example: 250 ms
                // since the last call is passed as 0.25.
                MoveControllers[x].Main((now - LastMoveCall) / (double)1000);
            }

            LastMoveCall = now;
        }
    }
}
