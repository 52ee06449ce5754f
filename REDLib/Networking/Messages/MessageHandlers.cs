using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using REDLib.Debugging;

namespace REDLib.Networking.Messages
{
    /// <summary>Finds every [MessageHandler] in the loaded assemblies and hands each received message to its handler.</summary>
    public static class MessageHandlers
    {
        /// <summary>Where received messages wait for the server's loop, which handles them one at a time between its engines'
        /// turns; without a loop (null) a message is handled on its connection's thread. A seed is always handled at once:
        /// the start actions wait for it before the loop runs.</summary>
        public static ConcurrentQueue<NetworkMessage> Queue { get; set; }

        public static void Receive(NetworkMessage message)
        {
            var queue = Queue;
            if (queue == null || message.Command == NETCOMMAND.NC_MISC_SEED_ACK)
                Dispatch(message);
            else
                queue.Enqueue(message);
        }

        private static readonly ConcurrentDictionary<NETCOMMAND, Action<NetworkMessage>> Handlers = new ConcurrentDictionary<NETCOMMAND, Action<NetworkMessage>>();

        static MessageHandlers()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) => Register(args.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                Register(assembly);
        }

        private static void Register(Assembly assembly)
        {
            string libName = typeof(MessageHandlers).Assembly.GetName().Name;
            if (assembly != typeof(MessageHandlers).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == libName))
                return;

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                if (attribute == null)
                    continue;
                if (!Handlers.TryAdd(attribute.Command, (Action<NetworkMessage>)Delegate.CreateDelegate(typeof(Action<NetworkMessage>), method)))
                    Log.Warn($"A second handler for {attribute.Command} was ignored: {method.DeclaringType}.{method.Name}");
            }
        }

        public static void Dispatch(NetworkMessage message)
        {
            if (!Handlers.TryGetValue(message.Command, out var handler))
            {
                Log.Warn($"No handler for {message.Command} (0x{(ushort)message.Command:X4})");
                return;
            }

            try
            {
                handler(message);
            }
            catch (Exception e)
            {
                Log.Error($"Handling {message.Command} failed: {e}");
            }
        }
    }
}
