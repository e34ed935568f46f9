using System;

namespace Zalvavia.Caching
{
    /// <summary>
    /// An abstract base class for implementing caches.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public abstract class Cache<TKey, TValue> : IClearCache
    {
        /// <summary>
        /// The number of stored items.
        /// </summary>
        public abstract int Count { get; }
        /// <summary>
        /// The maximum number of items that can be cached.
        /// </summary>
        public int Capacity { get; private set; }
        /// <summary>
        /// Attempts to retrieve an item from the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <param name="value">The resulting item value.</param>
        /// <returns><c>true</c> if the retrieval was successful, otherwise <c>false</c>.</returns>
        public abstract bool TryGet(TKey key, out TValue value);
        /// <summary>
        /// Attempts to retrieve an item from the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <returns>The resulting item value.</returns>
        /// <remarks>This variant may return <c>null</c> even though the actual read item might be <c>null</c>.</remarks>
        public TValue Get(TKey key)
        {
            // A miss returns default(TValue), which looks the same as a stored default.
            TValue value;
            TryGet(key, out value);
            return value;
        }
        /// <summary>
        /// Puts an item into the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        /// <param name="value">The item value.</param>
        public abstract void Put(TKey key, TValue value);
        /// <summary>
        /// Removes an item with the given key from the cache.
        /// </summary>
        /// <param name="key">The item key.</param>
        public abstract void Remove(TKey key);
        /// <summary>
        /// Removes all items from the cache.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="capacity">The maximum number of items that can be cached.</param>
        protected Cache(int capacity)
        {
            // A negative capacity is treated as 0. The LRU and LFU caches read 0 as unlimited.
            Capacity = Math.Max(0, capacity);
        }

    }
}
