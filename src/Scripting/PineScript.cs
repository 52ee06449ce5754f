/*
 * Holds the map instance linked to a script, as a settable property.
 */
using REDLib.World;
using REDLib.GameObjects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Characters;

namespace ZoneServer.Scripting
{
    public class PineScript
    {

        public MapInstance Map { get; set; }



        public PineScript(string fileName)
        {
        }
    }
}
