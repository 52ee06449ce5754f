/*
 * Hands out 16-bit object handles from 1 to 65534 in round-robin order, and records each handle's
 * object type in one shared table guarded by a single lock. Allocate resumes where the previous
 * call stopped and skips handles still in use. Free returns a handle only when the caller names
 * the same type it was given for.
 */
using System;
using REDLib.Collections;
using REDLib.Debugging;

namespace REDLib.GameObjects
{
    /// <summary>Gives out object handles, each unique among the objects that hold one, and takes them back.</summary>
    public static class GameObjectAllocator
    {
        private const int FirstHandle = 1;
        private const int LastHandle = ushort.MaxValue - 1;

        private static readonly object Sync = new object();
        private static readonly FastDictionary<int, GameObjectType> InUse = new FastDictionary<int, GameObjectType>();
        private static int Next = FirstHandle;

        public static ushort Allocate(GameObjectType type)
        {
            lock (Sync)
            {
                // When all 65534 handles are taken, the probing loop below could never end, so a
                // full table throws first.
                if (InUse.Count >= LastHandle - FirstHandle + 1)
                    throw new InvalidOperationException("No free object handle is left");

                while (InUse.ContainsKey(Next))
                    Next = Next >= LastHandle ? FirstHandle : Next + 1;

                int handle = Next;
                InUse.Add(handle, type);
                // Moving past the handle just given means a freed handle is not reused until the
                // cursor wraps round to it; after 65534 the cursor goes back to 1.
                Next = Next >= LastHandle ? FirstHandle : Next + 1;
                return (ushort)handle;
            }
        }

        /// <summary>Gives a handle back; false when it was not given out for that type.</summary>
        public static bool Free(GameObjectType type, int handle)
        {
            lock (Sync)
            {
                if (!InUse.TryGetValue(handle, out var owner))
                {
                    Log.Warn($"Freeing object handle {handle} ({type}) that is not in use");
                    return false;
                }
                if (owner != type)
                {
                    Log.Warn($"Freeing object handle {handle} as {type}, but it was given to a {owner}");
                    return false;
                }
                return InUse.Remove(handle);
            }
        }
    }
}
