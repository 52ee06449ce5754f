using REDLib.GameObjects.NPC;
using REDLib.Networking;
using ZoneServer.Engines;

namespace ZoneServer.Services
{
    /// <summary>Runs the map script's event for an NPC when a player comes to see it ("NPCEvent_" + the NPC's mob index).</summary>
    internal static class EventService
    {
        internal static void LoadEvent(Client client, NPCInstance npc)
        {
            var character = client?.Character;
            var map = character?.Position?.Map;
            // Does nothing when the client has no character on a map or the NPC has no mob.
            if (map == null || npc?.Mob == null)
            {
                return;
            }

            string function = "NPCEvent_" + npc.Mob.IndxName;

            // If a map has both a Lua and a C# script, both are called. Lua receives the handles;
            // C# receives the objects.
            if (ScriptEngine.LuaScriptsByMap.TryGetValue(map, out var luaScript))
            {
                luaScript.Call(function, character.Handle, npc.Handle);
            }

            if (ScriptEngine.CSScriptsByMap.TryGetValue(map, out var csScript))
            {
                csScript.Call(function, character, npc);
            }
        }
    }
}
