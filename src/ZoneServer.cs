using REDLib;
using REDLib.Debugging;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Local;
using System;
using System.IO;
using ZoneServer.Services;

namespace ZoneServer
{
    class ZoneServer : Server
    {
        public Listener RemoteListener { get; private set; }
        public Client WMServer { get; private set; }
        public Client GameLogServer { get; private set; }

        /// <summary>
        /// Order matters: LoadData fills Program.MapInfo, which the map loop enumerates, and the
        /// zone registers with the world manager only after the game log link is up and keyed.
        /// </summary>
        protected override void PerformStartActions()
        {
            // Append zone number to the console title
            Console.Title += string.Format(" [{0}]", Config.GetByte("SERVER", "Number"));

            // Load shine data
            Program.ShinePath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + Config.GetString("DATA", "Path")).Replace("\\", "/");
            // ShinePath is the base directory joined with the configured relative path, made
            // absolute and given forward slashes, and LoadData reads from it.
            Program.LoadData();

            // Open the zone's maps, with their scripts, NPCs and mobs
            foreach (var map in Program.MapInfo.Keys)
                MapService.Find(map, 0);

            // Load guilds
            GuildService.LoadAllGuilds();

            // Open the *REMOTE* listener
            RemoteListener = new Listener(Config.GetString("NET", "RemoteListenIP"), Config.GetInt32("NET", "RemoteListenPort"));

            // Connect to the world manager server
            WMServer = new Client(Config.GetString("NET", "WMConnectIP"), Config.GetInt32("NET", "WMConnectPort"));

            // Connect to the game log server
            GameLogServer = new Client(Config.GetString("NET", "GameLogConnectIP"), Config.GetInt32("NET", "GameLogConnectPort"));

            // Wait for a connection to the game log server
            while (!GameLogServer.IsConnected || GameLogServer.EncryptionTable == null)
            {
            }

            // Register this zone with the world manager
            RegisterZone();
        }

        /// <summary>
        /// Neither connection wait has a timeout, so start-up blocks until the world manager link
        /// is connected and has its encryption table.
        /// </summary>
        private void RegisterZone()
        {
            // Make sure the world manager server connection exists
            if (WMServer == null)
            {
                // Critical registration failure if not
                Log.Fatal("Could not register the zone because the world manager server connection does not exist");
                // Start-up goes on without registration; nothing here retries it.
                return;
            }

            // Wait for a connection to the world manager server
            while (!WMServer.IsConnected || WMServer.EncryptionTable == null)
            {
            }

            // Request to register with the world manager server
            new PROTO_NC_LOCAL_REGISTERZONE_REQ(
                Config.GetByte("SERVER", "Number"),
                Config.GetString("NET", "RemoteListenIP"),
                Config.GetInt32("NET", "RemoteListenPort")).
                SendLocal(WMServer, true);
        }
    }
}
