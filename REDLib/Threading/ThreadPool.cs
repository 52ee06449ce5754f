/*
 * Queues work on the .NET thread pool through one shared instance; an exception the work throws is
 * logged as an error and goes no further.
 */
using System;

namespace REDLib.Threading
{
    /// <summary>Runs work such as database saves off the server's loop.</summary>
    public sealed class ThreadPool
    {
        public static ThreadPool Instance { get; } = new ThreadPool();

        public void QueueWorkItem(Action work)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Debugging.Log.Error(e.ToString());
                }
            });
        }
    }
}
