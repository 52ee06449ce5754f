using System.Collections.Concurrent;
using System.Collections.Generic;

namespace REDLib.Collections
{
    /// <summary>A dictionary as the server uses it.</summary>
    public class FastDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public FastDictionary() { }

        public FastDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

        public FastDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }

        /// <summary>The value of a key, or default where the key is missing.</summary>
        public new TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : default;
            set => base[key] = value;
        }
    }

    /// <summary>A thread-safe dictionary with the Add and Remove of a plain one.</summary>
    public class FastConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        public FastConcurrentDictionary() { }

        public FastConcurrentDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }

        public FastConcurrentDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection) : base(collection) { }

        public void Add(TKey key, TValue value)
        {
            if (!TryAdd(key, value))
                throw new System.ArgumentException("An item with the same key has already been added.");
        }

        public bool Remove(TKey key) => TryRemove(key, out _);

        public bool Remove(TKey key, out TValue value) => TryRemove(key, out value);

        /// <summary>The value of a key, or default where the key is missing.</summary>
        public new TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : default;
            set => base[key] = value;
        }
    }
}
