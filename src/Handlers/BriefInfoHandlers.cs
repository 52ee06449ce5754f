/*
 * Maps NC_BRIEFINFO_INFORM_CMD to a handler with an empty body, so receiving it has no effect.
 */
using REDLib.Networking.Messages;

namespace ZoneServer.Handlers
{
    public static class BriefInfoHandlers
    {
        [MessageHandler(NETCOMMAND.NC_BRIEFINFO_INFORM_CMD)]
        public static void NC_BRIEFINFO_INFORM_CMD(NetworkMessage msg)
        {
        }
    }
}
