/*
 * Copies a Lua table's values into an object array in the table's own value order.
 */
using NLua;

namespace ZoneServer.Scripting
{
    public static class LuaExtensions
    {
        public static object[] ToArray(this LuaTable table)
        {
            var args = new object[table.Values.Count];

            table.Values.CopyTo(args, 0);

            return args;
        }
    }
}
