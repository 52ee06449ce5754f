/*
 * Refreshes visibility for every active object on every active map by passing each one to
 * VisibilityService.Update.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class VisibilityEngine : IEngine
    {
        public void Main(long Now)
        {
            for (int x = MapService.ActiveMaps.GetUpperBound(); x >= 0; x--)
            {
                // The map's ActiveObjects is copied first, so updates that add or remove objects
                // do not alter the list being walked.
                var ObjectsInMap = new FastList<GameObject>(MapService.ActiveMaps[x].ActiveObjects);

                for (int y = ObjectsInMap.GetUpperBound(); y >= 0; y--)
                {
                    VisibilityService.Update(ObjectsInMap[y]);
                }
            }
        }
    }
}
