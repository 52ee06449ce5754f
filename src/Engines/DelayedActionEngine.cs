/*
 * Runs delayed actions that are due. Each entry in the shared DelayedAction.DelayedActions list
 * whose InvokeTime has been reached is invoked once and then removed, whether it succeeded or
 * threw.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.Networking.Messages;
using System;

namespace ZoneServer.Engines
{
    public class DelayedActionEngine : IEngine
    {
        public void Main(long Now)
        {
            for (int x = DelayedAction.DelayedActions.GetUpperBound(); x >= 0; x--)
            {
                DelayedAction DelayedAction = DelayedAction.DelayedActions[x];

                if (Now >= DelayedAction.InvokeTime)
                {
                    try
                    {
                        // An exception is logged instead of propagated. This way one failing
                        // action neither stops the scan nor keeps its entry in the list.
                        DelayedAction.Action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"DelayedActionEngine::Main -> Exception: {ex}");
                    }

                    DelayedAction.DelayedActions.Remove(DelayedAction);
                }
            }
        }
    }
}
