using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>The items of type TResult that match.</summary>
        public FastList<TResult> Filter<TResult>(Predicate<T> match) => new FastList<TResult>(FindAll(match).OfType<TResult>());

        /// <summary>The first count items.</summary>
        public FastList<T> Take(int count) => new FastList<T>(GetRange(0, Math.Min(Math.Max(count, 0), Count)));

        /// <summary>The first item that matches, or default where none does.</summary>
        public T First(Func<T, bool> match)
        {
            foreach (T item in this)
                if (match(item))
                    return item;
            return default;
        }

        /// <summary>A copy of the list, for walking it while it changes.</summary>
        public void Copy(out FastList<T> copy)
        {
            lock (SyncRoot)
                copy = new FastList<T>(this);
        }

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

        /// <summary>Puts the items in a random order; returns the list itself.</summary>
        public FastList<T> Shuffle()
        {
            var rnd = new Random();
            for (int i = Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                T t = base[i];
                base[i] = base[j];
                base[j] = t;
            }
            return this;
        }
    }
}
