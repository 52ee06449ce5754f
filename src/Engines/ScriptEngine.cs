/*
 * Keeps loaded scripts by kind (Lua, C# script files and Pine) in static lists and per-map
 * dictionaries, plus a map from game objects to script objects. Each call runs Main on every Lua
 * script followed by Entrance on each of its objects, then Main on every C# script with the
 * current clock. Pine scripts are not run here. Entries queued in the three removal lists are
 * taken off their lists after the runs, and the queues are cleared.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Networking;
using REDLib.Platform;
using REDLib.World;
using System.Collections.Generic;
using ZoneServer.Scripting;

namespace ZoneServer.Engines
{
    public class ScriptEngine : IEngine
    {
        public static volatile FastList<LuaScript> LuaScripts = new FastList<LuaScript>();
        public static volatile FastDictionary<MapInstance, LuaScript> LuaScriptsByMap = new FastDictionary<MapInstance, LuaScript>();

        public static volatile FastDictionary<REDLib.GameObjects.GameObject, ScriptObject> ScriptObjects = new FastDictionary<REDLib.GameObjects.GameObject, ScriptObject>();

        public static volatile FastList<CSScriptFile> CSScripts = new FastList<CSScriptFile>();
        public static volatile FastDictionary<MapInstance, CSScriptFile> CSScriptsByMap = new FastDictionary<MapInstance, CSScriptFile>();

        public static volatile FastList<PineScript> PineScripts = new FastList<PineScript>();
        public static volatile FastDictionary<MapInstance, PineScript> PineScriptsByMap = new FastDictionary<MapInstance, PineScript>();

        /// <summary>
        /// Private removal queues that Main drains once per call, after all scripts have run.
        /// </summary>
        private static volatile FastList<LuaScript> ScriptsToRemove = new FastList<LuaScript>();
        private static volatile FastList<CSScriptFile> CSScriptsToRemove = new FastList<CSScriptFile>();
        private static volatile FastList<PineScript> PineScriptsToRemove = new FastList<PineScript>();

        public void Main(long now)
        {
            for (int x = 0; x < LuaScripts.Count; x++)
            {
                LuaScript LuaScript = LuaScripts[x];

                // Lua Main receives the script's own Handle. Its objects run after it on the same
                // tick, each getting its own handle and the script's handle.
                LuaScript.Call("Main", new object[] { LuaScript.Handle });

                for (int y = 0; y < LuaScript.Objects.Count; y++)
                {
                    ScriptObject ScriptObject = LuaScript.Objects[y];

                    ScriptObject.Perform("Entrance", new object[] { ScriptObject.Handle, LuaScript.Handle });
                }
            }

            for(int x = 0; x < CSScripts.Count; x++)
            {
                CSScriptFile CSScript = CSScripts[x];

                // C# scripts receive Time.Milliseconds() instead of the now passed in, so their
                // time can be slightly later than what other engines see.
                CSScript.Call("Main", Time.Milliseconds());
            }

            // Removal waits until after the runs, so a script queued during this tick still
            // finishes this tick's call.
            for(int x = CSScriptsToRemove.UpperBound; x >= 0; x--)
            {
                CSScriptFile CSScript = CSScriptsToRemove[x];

                CSScripts.Remove(CSScript);
            }

            for (int x = ScriptsToRemove.UpperBound; x >= 0; x--)
            {
                LuaScript LuaScript = ScriptsToRemove[x];

                LuaScripts.Remove(LuaScript);
            }

            for(int x = PineScriptsToRemove.UpperBound; x >= 0; x--)
            {
                PineScript PineScript = PineScriptsToRemove[x];

                PineScripts.Remove(PineScript);
            }

            // The queues are cleared so the same script is not removed again on the next call.
            ScriptsToRemove.Clear();
            CSScriptsToRemove.Clear();
            PineScriptsToRemove.Clear();
        }
    }
}
