using ZoneServer.Services;
using REDLib.Networking.Messages.Structures.Local;

namespace ZoneServer.Logic
{
    internal static class ZoneLogic
    {
        /// <summary>
        /// Its own zone number is ignored. Otherwise this call blocks until the new zone's client
        /// is connected and has an encryption table, then sends this zone's number, IP and port so
        /// the other zone can register it in turn.
        /// </summary>
        internal static void RegisterZone(byte ZoneNo, string IP, int Port)
        {
            // Ignore invalid data
            if(ZoneNo == Program.ServerInstance.Config.GetByte("SERVER", "Number"))
            {
                return;
            }

            // Register and store the new zone server
            var zone = ZoneService.RegisterZone(ZoneNo, IP, Port);
             
            // Wait for the zone to be connected
            while(!zone.Client.IsConnected || zone.Client.EncryptionTable == null);

            // Send a self-registration prompt
            new PROTO_NC_LOCAL_REGISTEROTHERZONE_CMD(Program.ServerInstance.Config.GetByte("SERVER", "Number"), 
                Program.ServerInstance.Config.GetString("NET", "RemoteListenIP"),
                Program.ServerInstance.Config.GetInt32("NET", "RemoteListenPort")).SendLocal(zone.Client);
        }
    }
}
