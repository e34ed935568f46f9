using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Caching
{
    /// <summary>
    /// A cache that stores items for a given amount of time.
    /// </summary>
    /// <typeparam name="TKey">The type of item keys.</typeparam>
    /// <typeparam name="TValue">The type of items.</typeparam>
    /// <seealso cref="Zalvavia.Caching.Cache{TKey,TValue}" />
    public class ExpirationCache<TKey, TValue> : Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, Entry> _items;
        private readonly Func<TValue, DateTime> _getExpirationTime;
        private readonly TimeSpan _cleanupDelay;
        private DateTime _lastCleanup;

        /// <summary>
        /// Set this during a unit test to alter the perception of current time.
        /// </summary>
        internal DateTime? UnitTestTime { get; set; }
        /// <summary>
        /// Times are in UTC so that changes to local clock settings do not move expirations.
        /// </summary>
        internal DateTime Now => UnitTestTime ?? DateTime.UtcNow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpirationCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="cleanupDelay">The minimal amount of time between cache cleanups (to remove expired items).
        /// Defaults to <see cref="TimeSpan.Zero"/>.</param>
        public ExpirationCache(TimeSpan? cleanupDelay = null)
            : this((Func<TValue, DateTime>)null, cleanupDelay)
        { }
        private readonly object _sync = new object();
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpirationCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="lifeTime">The lifetime of cached items.</param>
        /// <param name="cleanupDelay">The minimal amount of time between cache cleanups (to remove expired items).
        /// Defaults to <see cref="TimeSpan.Zero"/>.</param>
        public ExpirationCache(TimeSpan lifeTime, TimeSpan? cleanupDelay = null)
            : base(0)
        {
            _items = new Dictionary<TKey, Entry>();
            // Each item's expiry is computed when it is put. For example, a 5-minute lifetime put
            // at 10:00 expires at 10:05, and rewriting the item restarts that clock.
            _getExpirationTime = v => Now + lifeTime;
            _cleanupDelay = cleanupDelay ?? TimeSpan.Zero;
            _lastCleanup = Now;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpirationCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="getExpirationTime">A function computing the expiration time of a given cached item.</param>
        /// <param name="cleanupDelay">The minimal amount of time between cache cleanups (to remove expired items).
        /// Defaults to <see cref="TimeSpan.Zero"/>.</param>
        public ExpirationCache(Func<TValue, DateTime> getExpirationTime, TimeSpan? cleanupDelay = null)
            : base(0)
        {
            _items = new Dictionary<TKey, Entry>();
            _getExpirationTime = getExpirationTime;
            _cleanupDelay = cleanupDelay ?? TimeSpan.Zero;
            _lastCleanup = Now;
        }

        private class Entry
        {
            public DateTime ExpirationTime { get; }
            public TValue Value { get; }
            public Entry(TValue value, DateTime expirationTime)
            {
                ExpirationTime = expirationTime;
                Value = value;
            }
        }
        /// <summary>
        /// The number of items currently stored in the cache (including items that have expired but were not yet removed).
        /// </summary>
        public override int Count
        {
            get
            {
                lock (_sync)
                {
                    return _items.Count;
                }
            }
        }
        /// <summary>
        /// Attempts to retrieve a non-expired item from the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <param name="value">The resulting item value.</param>
        /// <returns><c>true</c> if the retrieval was successful, otherwise <c>false</c>.</returns>
        public override bool TryGet(TKey key, out TValue value)
        {
            lock (_sync)
            {
                Entry entry;
                if (!_items.TryGetValue(key, out entry))
                {
                    value = default(TValue);
                    return false;
                }

                // An entry exactly at its expiration time is still returned; it counts as expired
                // only once the time is strictly later. Expired entries are removed when they are
                // read.
                if (entry.ExpirationTime < Now)
                {
                    _items.Remove(key);
                    value = default(TValue);
                    return false;
                }

                value = entry.Value;
                return true;
            }
        }

        /// <summary>
        /// Puts an item into the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <param name="value">The item value.</param>
        /// <param name="expirationTime">The item expiration time.</param>
        public void Put(TKey key, TValue value, DateTime expirationTime)
        {
            lock (_sync)
            {
                // A full sweep runs only during Put, and at most once per cleanup delay. Expired
                // items nobody reads stay in memory and are counted until that sweep.
                if (Now - _lastCleanup > _cleanupDelay)
                {
                    // The keys are copied to an array first, because removing from a Dictionary
                    // while enumerating it throws.
                    foreach (var expiredKey in _items
                        .Where(kv => kv.Value.ExpirationTime < Now)
                        .Select(kv => kv.Key)
                        .ToArray())
                    {
                        _items.Remove(expiredKey);
                    }
                    _lastCleanup = Now;
                }

                _items[key] = new Entry(value, expirationTime);
            }
        }
        /// <summary>
        /// Puts an item into the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <param name="value">The item value.</param>
        public override void Put(TKey key, TValue value)
        {
            if(_getExpirationTime == null)
                throw new InvalidOperationException("GetExpirationTime delegate is null.");
            Put(key, value, _getExpirationTime(value));
        }

        /// <summary>
        /// Removes an item with the given key from the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        public override void Remove(TKey key)
        {
            lock (_sync)
            {
                if (_items.ContainsKey(key))
                    _items.Remove(key);
            }
        }

        /// <summary>
        /// Removes all items from the cache.
        /// </summary>
        public override void Clear()
        {
            lock (_sync)
            {
                _items.Clear();
            }
        }

        /// <summary>
        /// Removes all items matching the given predicate.
        /// </summary>
        /// <param name="matching">The predicate used for item selection.
        /// If <c>null</c>, all items are removed.</param>
        public void RemoveAll(Func<TKey, bool> matching = null)
        {
            if (matching == null)
            {
                Clear();
                return;
            }

            lock (_sync)
            {
                foreach (var key in _items.Keys.Where(matching).ToList())
                    _items.Remove(key);
            }
        }
    }
}
