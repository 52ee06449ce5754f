/*
 * Start blocks the calling thread. It reads the config, opens the database, hands a fresh
 * concurrent message queue to MessageHandlers, runs the start actions and creates the engines. It
 * then loops until Stop clears the volatile Running flag, which may happen from any thread. Each
 * pass dispatches every queued message before ticking the engines.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Networking.Messages;
using REDLib.Platform;

namespace REDLib
{
    /// <summary>The base of a server program: its config (NAME.ini beside the program), the database connection,
    /// the start actions, and the loop that handles the received messages and ticks every IEngine of the program's
    /// assembly until Stop.</summary>
    public abstract class Server
    {
        private volatile bool Running;

        public Config Config { get; private set; }

        public OdbcConnection ODBCConnection { get; private set; }

        public FastList<IEngine> Engines { get; } = new FastList<IEngine>();

        protected abstract void PerformStartActions();

        public void Start()
        {
            // Running is set first, so a Stop during the start actions skips the loop, though the
            // engines are still created.
            Running = true;
            string name = GetType().Assembly.GetName().Name;
            // An assembly named GameServer reads GameServer.ini from the program directory.
            Config = new Config(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".ini"));

            ODBCConnection = new OdbcConnection(Config.GetString("ODBC", "ConnectionString"));
            ODBCConnection.Open();

            var received = new ConcurrentQueue<NetworkMessage>();
            MessageHandlers.Queue = received;

            PerformStartActions();

            // Each concrete IEngine type needs a parameterless constructor; without one, Activator
            // throws and Start fails.
            foreach (var type in GetType().Assembly.GetTypes().Where(t => typeof(IEngine).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                Engines.Add((IEngine)Activator.CreateInstance(type));

            Log.Info($"{name} started with {Engines.Count} engines");

            while (Running)
            {
                while (received.TryDequeue(out var message))
                    MessageHandlers.Dispatch(message);

                // One time value serves every engine in a pass.
                long now = Time.Milliseconds();
                for (int i = 0; i < Engines.Count; i++)
                {
                    // An engine that throws is logged and still ticks on the next pass.
                    try
                    {
                        Engines[i].Main(now);
                    }
                    catch (Exception e)
                    {
                        Log.Error($"{Engines[i].GetType().Name} failed: {e}");
                    }
                }
                // Keeps an idle loop from spinning a core.
                Thread.Sleep(1);
            }

            MessageHandlers.Queue = null;
            ODBCConnection.Close();
            Log.Info($"{name} stopped");
        }

        public void Stop(string reason = null)
        {
            if (reason != null)
                Log.Warn($"Stopping: {reason}");
            Running = false;
        }
    }
}
