using System;
using System.Web;
using System.Web.Caching;

namespace Zalvavia.Web
{
    /// <summary>
    /// Provides caching functionality for the UI layer
    /// </summary>
    /// <typeparam name="T">Type that will be cached</typeparam>
    public class CacheProvider<T>
    {
        /// <summary>
        /// Sentinel stored in place of null so that an empty result is also cached. A missing key
        /// reads back as null, so only this object tells "cached as empty" apart from "not cached".
        /// </summary>
        private static readonly object nullValue = new object();

        /// <summary>
        /// Sets an object in the cache. If the object already exists it is replaced.
        /// </summary>
        /// <typeparam name="TValue">Type of the object that will be cached</typeparam>
        /// <param name="key">Cache key under which the object will be cached</param>
        /// <param name="expirationMinutes">The minutes that the cache will expire in</param>
        /// <param name="isAbsoluteExpiration">If yes then absolute expiration will be used otherwise sliding</param>
        /// <param name="value">The object that will be cached</param>
        public void Set<TValue>(string key, int expirationMinutes, bool isAbsoluteExpiration, TValue value)
        {
            var cache = HttpRuntime.Cache;
            // Keys are scoped by the simple name of T, e.g. T = Customer and key "42" give
            // "Customer_42".
            var fullKey = typeof(T).Name + "_" + key;
            var cachedObj = cache[fullKey];

            if (cachedObj == null)
            {
                // An absent key goes through Get so the expiry policy is applied.
                Get(key, expirationMinutes, isAbsoluteExpiration, () => value);
                return;
            }

            // Insert stores the replacement with the expiry given to this call.
            cache.Insert(fullKey, (object)value ?? nullValue, null,
                isAbsoluteExpiration ? DateTime.Now.AddMinutes(expirationMinutes) : Cache.NoAbsoluteExpiration,
                isAbsoluteExpiration ? Cache.NoSlidingExpiration : TimeSpan.FromMinutes(expirationMinutes));
        }

        /// <summary>
        /// Retrieves an object of type TResult from the cache. If the object does not exist it will be initialized from the loader
        /// </summary>
        /// <typeparam name="TResult">Type of the object that will be returned</typeparam>
        /// <param name="key">Cache key under which the object will be cached</param>
        /// <param name="expirationMinutes">The minutes that the cache will expire in</param>
        /// <param name="isAbsoluteExpiration">If yes then absolute expiration will be used otherwise sliding</param>
        /// <param name="loader">The loader function for this object</param>
        /// <returns>Returns cached or loaded object</returns>
        public TResult Get<TResult>(string key, int expirationMinutes,
             bool isAbsoluteExpiration, Func<TResult> loader)
        {
            var cache = HttpRuntime.Cache;
            var fullKey = typeof(T).Name + "_" + key;

            var cachedObject = cache[fullKey];

            if (cachedObject == null)
            {
                DateTime absoluteExpiration;
                TimeSpan slidingExpiration;

                if (isAbsoluteExpiration)
                {
                    // Absolute: with 10 minutes the entry is dropped 10 minutes after it was
                    // added, however often it is read.
                    absoluteExpiration = DateTime.Now.AddMinutes(expirationMinutes);
                    slidingExpiration = Cache.NoSlidingExpiration;
                }
                else
                {
                    absoluteExpiration = Cache.NoAbsoluteExpiration;
                    // Sliding: with 10 minutes the entry is dropped only after 10 minutes pass
                    // without a read.
                    slidingExpiration = TimeSpan.FromMinutes(expirationMinutes);
                }

                cachedObject = loader.Invoke();
                // Add does not overwrite an existing entry. If another request stored the key
                // first, that entry stays and this call returns its own loaded value.
                cache.Add(fullKey, cachedObject ?? nullValue, null,
                    absoluteExpiration, slidingExpiration, CacheItemPriority.Normal, null);
            }

            // Reference comparison against the sentinel. An empty result comes back as default,
            // e.g. null or 0.
            if (cachedObject == nullValue)
            {
                return default(TResult);
            }

            return (TResult)cachedObject;
        }

        /// <summary>
        /// Clears object from the cache
        /// </summary>
        /// <param name="key">Cache key under which the object is cached</param>
        public void Clear(string key)
        {
            var cache = HttpRuntime.Cache;
            var fullKey = typeof(T).Name + "_" + key;

            if (cache[fullKey] != null)
            {
                cache.Remove(fullKey);
            }
        }
    }
}
