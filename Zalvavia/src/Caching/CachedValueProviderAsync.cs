using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvavia.Caching
{
    /// <summary>
    /// A cache that will (if configured accordingly) allow only one provisioning operation per uncached key to
    /// take place at a time.
    /// In this context, a provisioning operation means a value returned from the async provideValue function.
    /// </summary>
    public class CachedValueProviderAsync<TKey, TValue>
    {
        private readonly Cache<TKey, TValue> _cache;
        private readonly Func<TKey, Task<TValue>> _provideValue;

        private readonly Dictionary<TKey, Task<TValue>> _provisions = new Dictionary<TKey, Task<TValue>>();

        public CachedValueProviderAsync(Cache<TKey, TValue> cache, Func<TKey, Task<TValue>> provideValue = null)
        {
            _cache = cache;
            _provideValue = provideValue;
        }

        public Task<TValue> Get(TKey key, Func<TKey, Task<TValue>> provideValue = null)
        {
            TValue item;
            // fast path if the item is readily available; no locking
            if (_cache.TryGet(key, out item))
                return Task.FromResult(item);

            // With no provider available this throws right away, instead of returning a faulted
            // task.
            return GetNewItem(key, provideValue ?? _provideValue ?? throw new ArgumentNullException(nameof(provideValue)));
        }

        private Task<TValue> GetNewItem(TKey key, Func<TKey, Task<TValue>> provideValue)
        {
            lock (_provisions)
            {
                Task<TValue> providerTask;
                TValue returnValue;
                if (_cache.TryGet(key, out returnValue))
                    return Task.FromResult(returnValue);

                if (_provisions.TryGetValue(key, out providerTask))
                    return providerTask;

                // Run the provider outside of our lock; once it has finished, a continuation
                // removes the pending provision again. Everyone else asking for the same key
                // meanwhile receives the same task.
                providerTask = Task.Run(() => Read(key, provideValue)).ContinueWith(ant =>
                {
                    lock (_provisions)
                    {
                        _provisions.Remove(key);
                    }
                    return ant.GetAwaiter().GetResult();
                });

                // The task is registered while the lock is still held, so no second load can start
                // for this key.
                _provisions[key] = providerTask;
                return providerTask;
            }
        }

        private async Task<TValue> Read(TKey key, Func<TKey, Task<TValue>> provideValue)
        {
            var value = await provideValue(key);
            // The value is cached before the continuation removes the pending entry, so there is
            // no gap in which a new caller would start another load.
            _cache.Put(key, value);
            return value;
        }
    }
}
