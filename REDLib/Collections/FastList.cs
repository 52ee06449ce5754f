using System;
using System.Collections.Generic;

namespace REDLib.Collections
{
    /// <summary>A list whose indexer answers default past its end, with the helpers the server uses.</summary>
    public class FastList<T> : List<T>
    {
        private readonly object SyncRoot = new object();

        public FastList() { }

        public FastList(int capacity) : base(capacity) { }

        public FastList(IEnumerable<T> collection) : base(collection) { }

        public int UpperBound => Count - 1;

        public int GetUpperBound() => Count - 1;

        public new T this[int index]
        {
            get => index >= 0 && index < Count ? base[index] : default;
            set => base[index] = value;
        }

        public FastList<T> Filter(Predicate<T> match) => new FastList<T>(FindAll(match));

        public void AddSafe(T item)
        {
            lock (SyncRoot)
                Add(item);
        }

        public bool RemoveSafe(T item)
        {
            lock (SyncRoot)
                return Remove(item);
        }

        public void Shuffle()
        {
            var rnd = new Random();
            for (int i = Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                T t = base[i];
                base[i] = base[j];
                base[j] = t;
            }
        }
    }

    public static class FastListExtensions
    {
        public static FastList<T> ToFastList<T>(this IEnumerable<T> source) => new FastList<T>(source);
    }
}
