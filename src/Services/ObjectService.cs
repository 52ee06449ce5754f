/*
 * Sends one client everything needed to show an object: the brief-info entry first, then extras
 * that depend on type and state. Mobs get a level packet, NPCs have their event loaded, and
 * objects with abstates get their abstate info. An object carrying a MoveTarget property has its
 * movement replayed.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Platform;
using REDLib.World;

namespace ZoneServer.Services
{
    internal class ObjectService
    {
        internal static void Spawn(Client Client, GameObject Object)
        {
            new PROTO_NC_BRIEFINFO_IN_CMD(Object).Send(Client);

            if (Object.Type == GameObjectType.Mob)
            {
                var Mob = Object as MobInstance;

                if (Mob != null)
                {
                    new PROTO_NC_BRIEFINFO_LEVELCHANGE_CMD(Mob).Send(Client);
                }
            }
            if(Object.Type == GameObjectType.NPC)
            {
                var NPC = Object as NPCInstance;

                if(NPC != null)
                {
                    EventService.LoadEvent(Client, NPC);
                }
            }

            if(Object.AbStates.Count > 0)
            {
                new PROTO_NC_BRIEFINFO_ABSTATEINFO_CMD(Object).Send(Client);
            }

            if (Object.Properties.ContainsKey("MoveTarget"))
            {
                var Movement = Object.Properties["MoveTarget"] as Movement;

                new PROTO_NC_BRIEFINFO_ACK(Object.Handle, PacketVariant.Char, Movement).Send(Client);

                // The time is treated as seconds. A distance of 300 at speed 100 gives 3, so the
                // move ends at BaseTime + 3000 ms.
                var run_time = Movement.Destination.Distance(Object.Position.ToVector2()) / Object.Stats.CurrentMovementSpeed;


                var pos_x_time = Movement.BaseTime + (long)(run_time * 1000.0);
                // The movement was already sent to this client. A finished move is then dropped so
                // that later spawns no longer replay it.
                if (Time.Milliseconds() > pos_x_time)
                {
                    Object.Properties.Remove("MoveTarget");
                }
            }
        }
    }
}
