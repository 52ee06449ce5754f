/*
 * Tracks pending transfers by key along with the millisecond time each was added, and holds a
 * shared table of instance links.
 */
using REDLib.Collections;
using REDLib.Platform;
using REDLib.World;
using System.CodeDom.Compiler;

namespace ZoneServer.Services
{
    internal static class TransferService
    {
        private static readonly FastDictionary<string, long> ActiveTransfers = new FastDictionary<string, long>(); // string, time of add to list
        public static readonly FastDictionary<string, InstanceLink> InstanceLinks = new FastDictionary<string, InstanceLink>();
		
        internal static void AddTransfer(string validate_new)
        {
            // A duplicate key is ignored, so the first add time is kept.
            if (ActiveTransfers.ContainsKey(validate_new))
            {
                // Already exists
                return;
            }

            ActiveTransfers.Add(validate_new, Time.Milliseconds());
        }

        internal static FastDictionary<string,long> GetTransfers()
        {
            // Returns the shared dictionary itself, so a caller sees later adds and its changes
            // affect every user.
            return ActiveTransfers;
        }
    }
}
