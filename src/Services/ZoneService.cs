/*
 * Records another zone server by number and address, with a client for reaching it.
 */
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Local;
using REDLib.Networking;
using System.Net.Sockets;

namespace ZoneServer.Services
{
    internal static class ZoneService
    {
        internal static FastList<Zone> OtherZones = new FastList<Zone>();

        internal static Zone RegisterZone(byte ZoneNo, string IP, int Port)
        {
            var zone = new Zone
            {
                Client = new Client(IP, Port),
                Number = ZoneNo,
                IPAddress = IP,
                Port = Port
            };

            Log.Print($"Registered zone -> N={ZoneNo}");

            // Each call appends a new entry, so registering the same number twice leaves two
            // entries.
            OtherZones.Add(zone);

            return zone;
        }
    }
}
