/*
 * Records each client once, together with the time it was first added. GetClientsToPing returns
 * the same dictionary instance, not a copy.
 */
using REDLib.Collections;
using REDLib.Networking;
using REDLib.Platform;

namespace ZoneServer.Services;

internal static class PingService
{
    private static readonly FastDictionary<Client, long> ActiveClientsToPing = new();

    internal static void AddClientToPing(Client Client)
    {
        if (ActiveClientsToPing.ContainsKey(Client))
            return;
        ActiveClientsToPing.Add(Client, Time.Milliseconds());
    }

    internal static FastDictionary<Client, long> GetClientsToPing()
    {
        return ActiveClientsToPing;
    }
}
