using REDLib.GameObjects.NPC;
using REDLib.Networking.Messages.Structures.Menu;
using ZoneServer.Services;

namespace ZoneServer.Callbacks
{
    /// <summary>What the answer to a server menu does: RequestService calls the method its request names, with the request and the reply chosen.</summary>
    public static partial class RequestCallbacks
    {
        /// <summary>A gate's question: the yes takes its owner to the gate's map (the request's argument), at the gate's place there.</summary>
        public static void Link(Request request, string reply)
        {
            if (reply == Program.Script["Yes"] && request.Target is NPCInstance npc && npc.Gate != null)
                LinkService.LinkTo(request.Owner, (string)request.Argument, npc.Gate.Position.X, npc.Gate.Position.Y, npc.Gate.Position.D);
        }
    }
}
