/*
 * Performs per-tick housekeeping. Cut clients log out their character or are dropped from the
 * other-zone list; force-closed clients with a character are logged out and disposed; both lists
 * are then cleared. Transfers and instance links at least 7 seconds old are discarded. Clients are
 * pinged or disconnected by heartbeat timing. Character controllers are ticked, and timed game
 * components are either ticked or detached.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Misc;
using REDLib.World;
using System;
using System.Collections.Generic;
using System.Linq;
using ZoneServer.Logic;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class MiscEngine : IEngine
    {
        public void Main(long now)
        {
            for (int x = Client.CutClients.GetUpperBound(); x >= 0; x--)
            {
                Client CutClient = Client.CutClients[x];

                // If the client has no character, or its character is linking, it is not logged
                // out here. Instead, every OtherZones entry whose Client it is gets removed.
                if (CutClient.Character != null && !CutClient.Character.IsLinking)
                {
                    CharacterLogic.Logout(CutClient.Character);
                }
                else
                {
                    ZoneService.OtherZones.RemoveAll(Zone => Zone.Client == CutClient);
                }
            }

            // Clearing after the scan means each cut client is handled on one tick only.
            Client.CutClients.Clear();

            for (int x = Client.ForceClosedClients.GetUpperBound(); x >= 0; x--)
            {
                Client ForceClosedClient = Client.ForceClosedClients[x];

                // A force-closed client without a character is only dropped from the list. It is
                // not disposed here.
                if (ForceClosedClient.Character != null)
                {
                    CharacterLogic.Logout(ForceClosedClient.Character);
                    ForceClosedClient.Dispose();
                }
            }

            Client.ForceClosedClients.Clear();

            // Discard the instance links that have been there for more than 7 seconds
            FastList<string> TransferToRemove = new FastList<string>(TransferService.GetTransfers().Where(Transfer => (now - Transfer.Value) >= 7000).Select(Transfer => Transfer.Key));

            for (int x = TransferToRemove.GetUpperBound(); x >= 0; x--)
            {
                string Key = TransferToRemove[x];

                TransferService.GetTransfers().Remove(Key);
            }

            // Instance links use the same 7000 ms age, measured from each link's InitTime.
            var LinkKeysToRemove = new FastList<string>(TransferService.InstanceLinks.Where(link => now - link.Value.InitTime >= 7000).Select(link => link.Key));

            for (int x = LinkKeysToRemove.UpperBound; x >= 0; x--)
            {
                TransferService.InstanceLinks.Remove(LinkKeysToRemove[x]);
            }

            // Takes a snapshot of clients whose ping entry is at least 12000 ms old, copied so the
            // dictionary can be changed inside the loop. Example: entry 10000 at now 22000 is
            // selected. If LastPing is 21000 ms old, the client is disconnected; otherwise a
            // heartbeat is sent and the entry becomes 22000, so the next one comes no earlier than
            // 34000.
            FastList<Client> ClientsToPing = new FastList<Client>(PingService.GetClientsToPing().Where(Entry => now - Entry.Value >= 12000).Select(Entry => Entry.Key));

            for (int x = ClientsToPing.GetUpperBound(); x >= 0; x--)
            {
                Client PingedClient = ClientsToPing[x];

                // A client that is no longer connected is only dropped from ping tracking.
                if (!PingedClient.IsConnected)
                {
                    PingService.GetClientsToPing().Remove(PingedClient);
                }
                else if (now - PingedClient.LastPing >= 20000)
                {
                    Log.Warn($"Disconnecting {PingedClient.Character.Name} due to a ping timeout");

                    PingService.GetClientsToPing().Remove(PingedClient);
                    PingedClient.Disconnect();
                }
                else
                {
                    new PROTO_NC_MISC_HEARTBEAT_REQ().Send(PingedClient);

                    PingService.GetClientsToPing()[PingedClient] = now;
                }
            }

            for (int x = Character.ActiveControllers.GetUpperBound(); x >= 0; x--)
            {
                Character.ActiveControllers[x].Main(now);
            }

            for (int x = GameObject.ActiveComponents.GetUpperBound(); x >= 0; x--)
            {
                IGameComponent component = GameObject.ActiveComponents[x];

                // A Duration of -1 means the component never expires. Any other component is
                // detached once now reaches AddTime plus Duration, and it does not run Main on
                // that tick.
                if(component.Duration != -1 && now - component.AddTime >= component.Duration)
                {
                    component.Object.Detach(component);
                }
                else
                {
                    component.Main(now);
                }
            }
        }
    }
}
