/*
 * Logs a warning and stops the server instance when zone registration fails; success needs
 * nothing.
 */
using REDLib.Debugging;

namespace ZoneServer.Logic
{
    internal static class WMServerLogic
    {
        internal static void DidZoneRegister(bool Success)
        {
            if (!Success)
            {
                Log.Warn("Zone registration failed");
                Program.ServerInstance.Stop();
            }
        }
    }
}
