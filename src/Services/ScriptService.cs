/*
 * Runs a named function in the Lua or C# script attached to a character's current map; when that
 * map has no script of the requested kind, the call does nothing.
 */
using REDLib.GameObjects.Characters;
using ZoneServer.Engines;
using ZoneServer.Scripting;

namespace ZoneServer.Services
{
    internal static class ScriptService
    {
        internal static void CallLuaFunction(Character character, string func)
        {
            LuaScript luaScript;
            if (!ScriptEngine.LuaScriptsByMap.TryGetValue(character.Position.Map, out luaScript))
                return;

            // The Lua side receives the character's handle rather than the character object.
            luaScript.CallFieldFunction(func, character.Handle);
        }

        internal static void CallCSFunction(Character character, string func)
        {
            CSScriptFile script;
            if (!ScriptEngine.CSScriptsByMap.TryGetValue(character.Position.Map, out script))
                return;

            script.Call(func, character);
        }
    }
}
