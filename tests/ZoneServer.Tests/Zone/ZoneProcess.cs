/*
 * Starts the built ZoneServer.exe under Mono from the repository's Debug net48 output and records
 * everything it prints on standard output and error. Handlers tagged with MessageHandler add
 * incoming messages to static blocking queues, and Expect takes from the registration queue with a
 * timeout. Dispose ends the process, waits for it to exit and then stops both listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using REDLib.Networking;
using REDLib.Networking.Messages;

namespace ZoneServer.Tests.Zone
{
    /// <summary>The program as its users start it: ZoneServer.exe under Mono with the shipped config, data and schema,
    /// with this test's own world manager and game log listeners on the config's ports.</summary>
    internal sealed class ZoneProcess : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares it: a message one test leaves untaken is still queued
        /// for the next.
        /// </summary>
        internal static readonly BlockingCollection<NetworkMessage> FromZone = new BlockingCollection<NetworkMessage>();

        [MessageHandler(NETCOMMAND.NC_LOCAL_REGISTERZONE_REQ)]
        internal static void NC_LOCAL_REGISTERZONE_REQ(NetworkMessage message) => FromZone.Add(message);

        /// <summary>What the zone sends the game log server: item drops (type 5) and uses (type 9).</summary>
        internal static readonly BlockingCollection<NetworkMessage> GameLogs = new BlockingCollection<NetworkMessage>();

        [MessageHandler(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_5)]
        internal static void NC_LOG_GAME_DATA_TYPE_5(NetworkMessage message) => GameLogs.Add(message);

        [MessageHandler(NETCOMMAND.NC_LOG_GAME_DATA_TYPE_9)]
        internal static void NC_LOG_GAME_DATA_TYPE_9(NetworkMessage message) => GameLogs.Add(message);

        internal static string RepositoryRoot
        {
            get
            {
                // Climbs parent folders from the test's base directory until one holds
                // ZoneServer.sln; with no such ancestor, dir becomes null at the root and the loop
                // throws.
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "ZoneServer.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both listeners exist before the
        /// zone is launched.
        /// </summary>
        private readonly Listener WorldManager = new Listener("127.0.0.1", 9111);
        private readonly Listener GameLog = new Listener("127.0.0.1", 9112);
        internal readonly Process Process;
        internal readonly StringWriter Output = new StringWriter();

        /// <summary>What the zone has printed so far (its output is written on other threads).</summary>
        internal string Printed
        {
            get { lock (Output) return Output.ToString(); }
        }

        internal ZoneProcess()
        {
            string bin = Path.Combine(RepositoryRoot, "src", "bin", "Debug", "net48");
            var start = new ProcessStartInfo("mono", "ZoneServer.exe")
            {
                WorkingDirectory = bin,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            // Points the dynamic loader at the binary folder so native libraries beside the
            // executable resolve.
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = bin;
            Process = Process.Start(start);
            // Events arrive on other threads, hence the lock shared with Printed; a null Data at
            // end of stream becomes a blank line.
            Process.OutputDataReceived += (s, e) => { lock (Output) Output.WriteLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (Output) Output.WriteLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        internal NetworkMessage Expect(int milliseconds = 30000)
        {
            // On timeout the captured output goes into the exception, showing why nothing arrived.
            if (!FromZone.TryTake(out var message, milliseconds))
                throw new TimeoutException("the zone sent nothing; its output:\n" + Printed);
            return message;
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            // Waiting first means the listeners stop only after the zone is gone.
            Process.WaitForExit();
            WorldManager.Stop();
            GameLog.Stop();
        }
    }
}
