using System;
using REDLib.Collections;
using REDLib.Platform;

namespace REDLib
{
    /// <summary>An action to run once after a delay; the zone's DelayedActionEngine runs and removes those that are due.</summary>
    public class DelayedAction
    {
        public static volatile FastList<DelayedAction> DelayedActions = new FastList<DelayedAction>();

        public Action Action { get; set; }

        public long InvokeTime { get; set; }

        public static DelayedAction Add(Action action, long delay)
        {
            var delayedAction = new DelayedAction
            {
                Action = action,
                InvokeTime = Time.Milliseconds() + Math.Max(0L, delay)
            };

            DelayedActions.AddSafe(delayedAction);
            return delayedAction;
        }
    }
}
