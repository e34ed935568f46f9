/*
 * Keeps a cache with a capacity limit that evicts an entry with the fewest reads. Index maps each
 * key to its Entry, while _Buckets groups the same entries by read count in a SortedList, so the
 * lowest count sits at position 0. TryGet moves an entry up one bucket per hit, and Put adds new
 * entries at count zero after evicting from the lowest bucket when the cache is full. Remove and
 * Clear drop entries from both structures, and each of these four methods takes SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Caching
{
    /// <summary>
    /// Implements a Least-Frequently-Used cache, with constant time O(1) reads and writes.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class LFUCache<TKey, TValue> : Cache<TKey, TValue>
    {
        #region LFU DoublyLinkedList<T> "wrapper" Implementation.

        protected class Entry
        {
            public TKey Key;
            public TValue Value;

            /// <summary>
            /// Read count, which is also the key of the bucket holding this entry, so it may only
            /// change while the entry is out of its bucket.
            /// </summary>
            public int Reads;
        }

        #endregion

        protected readonly object SyncRoot = new object();
        /// <summary>
        /// Empty buckets are deleted, so every bucket present holds at least one entry.
        /// </summary>
        private readonly SortedList<int, HashSet<Entry>> _Buckets = new SortedList<int, HashSet<Entry>>();
        protected readonly Dictionary<TKey, Entry> Index = new Dictionary<TKey, Entry>();

        public LFUCache(int capacity)
            : base(capacity)
        {
        }

        #region ICache<TKey,TValue> Members

        public override int Count
        {
            get { return Index.Count; }
        }

        protected Entry Oldest
        {
            // Returns an entry from the bucket with the fewest reads; among tied entries the pick
            // follows HashSet enumeration order. It throws on an empty cache, so Put calls it only
            // once Count has reached a nonzero Capacity.
            get { return _Buckets.Values[0].First(); }
        }

        public override bool TryGet(TKey key, out TValue value)
        {
            lock (SyncRoot)
            {
                Entry entry;
                if (!Index.TryGetValue(key, out entry))
                {
                    value = default(TValue);
                    return false;
                }
                else
                {
                    // The entry leaves its old bucket before Reads changes, because
                    // RemoveFromBucket finds the bucket by the current count; for example, an
                    // entry with Reads 2 moves from bucket 2 to bucket 3.
                    RemoveFromBucket(entry);

                    entry.Reads++;

                    AddToBucket(entry);

                    value = entry.Value;
                    return true;
                }
            }
        }

        public override void Put(TKey key, TValue value)
        {
            lock (SyncRoot)
            {
                Entry entry;
                if (!Index.TryGetValue(key, out entry))
                {
                    // Capacity 0 means unbounded, and the base constructor turns negative
                    // capacities into 0. With Capacity 2 and two keys stored, a third key first
                    // evicts one entry from the lowest-count bucket.
                    if (Count >= Capacity && Capacity != 0)
                        Remove(Oldest.Key);

                    entry = new Entry { Key = key, Value = value, Reads = 0 };
                    AddToBucket(entry);
                    Index[key] = entry;
                }
                else
                {
                    // Replacing a value keeps its read count and bucket and never evicts.
                    entry.Value = value;
                }
            }
        }

        /// <summary>
        /// This method takes the lock itself; Put calls it while already holding the lock, which is re-entrant.
        /// </summary>
        public override void Remove(TKey key)
        {
            lock (SyncRoot)
            {
                Entry entry;
                if (!Index.TryGetValue(key, out entry))
                    return;

                Index.Remove(key);

                RemoveFromBucket(entry);
            }
        }

        public override void Clear()
        {
            lock (SyncRoot)
            {
                _Buckets.Clear();
                Index.Clear();
            }
        }

        #endregion

        protected void RemoveFromBucket(Entry entry)
        {
            var bucket = GetBucket(entry.Reads);
            bucket.Remove(entry);

            // Dropping an empty bucket keeps Values[0] at the lowest count that still has entries,
            // which Oldest relies on.
            if (bucket.Count == 0)
                _Buckets.Remove(entry.Reads);
        }

        protected void AddToBucket(Entry entry)
        {
            var bucket = GetBucket(entry.Reads);
            if (bucket == null)
            {
                bucket = new HashSet<Entry>();
                _Buckets.Add(entry.Reads, bucket);
            }

            bucket.Add(entry);
        }

        protected HashSet<Entry> GetBucket(int reads)
        {
            HashSet<Entry> bucket;
            if (!_Buckets.TryGetValue(reads, out bucket))
                return null; // Don't create an empty bucket.

            return bucket;
        }
    }
}
