/*
 * Binds a Lua script to a game object and sends named actions to script functions. SetAI records
 * which function handles an action. Perform looks that name up and calls it with the given
 * arguments.
 */
using System;
using NLua;
using REDLib.GameObjects;
using REDLib.Collections;

namespace ZoneServer.Scripting
{
    public class ScriptObject
    {

        #region Private Variables

        private readonly FastDictionary<String, String> Functions;

        #endregion


        #region Public Properties

        public LuaScript Script { get; set; }
        public GameObject Owner { get; set; }
        public UInt16 Handle { get; set; }

        #endregion



        #region Constructor

        public ScriptObject(LuaScript script, GameObject owner)
        {
            Script = script;
            Owner = owner;
            Functions = new FastDictionary<String, String>();
        }

        #endregion


        public void SetAI(String action, String function)
        {
            // Assigning through the indexer replaces any earlier function for the same action.
            Functions[action] = function;
        }
        public void Perform(String action, params Object[] args)
        {
            String function;
            // An action with no registered function is ignored.
            if (!Functions.TryGetValue(action, out function))
                return;
            Script.Call(function, args);
        }
    }
}
