using System.Collections.Generic;

namespace Zalvavia.Caching
{
    /// <summary>
    /// An LRU cache. Intended to be used as an in-memory cache. Semi-thread-safe (methods are locked, but internal
    /// properties are accessable). Should never be limited by memory (will throw an exception if it happens), but
    /// will be limited by actual physical memory size.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class LRUCache<TKey, TValue> : Cache<TKey, TValue>
    {
        #region LRU LinkedList<T> "wrapper" Implementation.

        // Yes, this became a bit unnecessary complex (non-uniform to other implementations).
        protected struct Entry
        {
            public TKey Key;
            public TValue Value;
        }
        #endregion

        /// <summary>
        /// The list runs from least recently used at the front to most recently used at the back.
        /// Index and List must always hold the same entries.
        /// </summary>
        protected readonly LinkedList<Entry> List = new LinkedList<Entry>();
        protected readonly Dictionary<TKey, Entry> Index = new Dictionary<TKey, Entry>();
        protected readonly object SyncRoot = new object();

        public LRUCache(int capacity)
            : base(capacity)
        {
        }

        #region ICache<TKey,TValue> Members

        public override int Count
        {
            get { return List.Count; }
        }

        private Entry Oldest
        {
            get { return List.First.Value; }
        }

        public override bool TryGet(TKey key, out TValue value)
        {
            lock (SyncRoot)
            {
                Entry entry;
                // A read moves the entry to the back, so eviction goes by least recent use.
                if (Index.TryGetValue(key, out entry))
                {
                    List.Remove(entry);
                    List.AddLast(entry);
                    value = entry.Value;
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }

        public override void Put(TKey key, TValue value)
        {
            lock (SyncRoot)
            {
                // Entry is a struct, and LinkedList.Remove finds the node by comparing values (Key
                // and Value), so removal depends on how the value compares for equality.
                if (Index.ContainsKey(key))
                    List.Remove(Index[key]);

                // Replacing an existing key first shrinks the count by one, so an update never
                // evicts another item.
                if (Count >= Capacity && Capacity != 0)
                    Remove(Oldest);

                var entry = new Entry { Key = key, Value = value };
                Index[key] = entry;

                List.AddLast(entry);
            }
        }

        public override void Remove(TKey key)
        {
            lock (SyncRoot)
            {
                Entry entry;
                if (Index.TryGetValue(key, out entry))
                    Remove(entry);
            }
        }

        protected virtual void Remove(Entry entry)
        {
            // The lock can be entered again by the same thread, so calling this from Put while it
            // holds SyncRoot works.
            lock (SyncRoot)
            {
                Index.Remove(entry.Key);
                List.Remove(entry);
            }
        }

        public override void Clear()
        {
            lock (SyncRoot)
            {
                List.Clear();
                Index.Clear();
            }
        }

        #endregion
    }
}
