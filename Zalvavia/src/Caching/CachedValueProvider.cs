using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvavia.Caching
{
    /// <summary>
    /// Loads a missing key once: callers that ask for the same key at the same time share one
    /// provider call, and each caller blocks until it finishes.
    /// </summary>
    public class CachedValueProvider<TKey, TValue>
    {
        private readonly Cache<TKey, TValue> _cache;
        private readonly Func<TKey, TValue> _provideValue;

        private readonly Dictionary<TKey, Task<TValue>> _provisions = new Dictionary<TKey, Task<TValue>>();

        public CachedValueProvider(Cache<TKey, TValue> cache, Func<TKey, TValue> provideValue = null)
        {
            _cache = cache;
            _provideValue = provideValue;
        }

        public TValue Get(TKey key, Func<TKey, TValue> provideValue = null)
        {
            TValue item;

            if (_cache.TryGet(key, out item))
                return item;

            // A per-call provider takes precedence over the constructor's. If neither is given, an
            // ArgumentNullException is thrown.
            var task = GetNewItem(key, provideValue ?? _provideValue ?? throw new ArgumentNullException(nameof(provideValue)));

            try
            {
                task.Wait();
                return task.Result;
            }
            catch (AggregateException ex) when (ex.InnerException != null)
            {
                // must unwrap
                throw ex.InnerException;
            }
        }

        private Task<TValue> GetNewItem(TKey key, Func<TKey, TValue> provideValue)
        {
            TaskCompletionSource<TValue> tcs;
            lock (_provisions)
            {
                TValue returnValue;
                // The cache is checked again under the lock, because another caller may have
                // finished loading between the first check and this point.
                if (_cache.TryGet(key, out returnValue))
                    return Task.FromResult(returnValue);

                Task<TValue> providerTask;
                if (_provisions.TryGetValue(key, out providerTask))
                    return providerTask;

                // Create a task completion source, which we will finish after
                // returning from the provider. That will avoid the external provider running
                // within our lock. Everyone else asking for the same key meanwhile
                // receives the task of this completion source.
                tcs = new TaskCompletionSource<TValue>();
                _provisions[key] = tcs.Task;
            }

            try
            {
                var value = provideValue(key);
                // The value is put in the cache before the task completes, so waiting callers and
                // later lookups see the same value. A failed load caches nothing and the next
                // request tries again.
                _cache.Put(key, value);
                tcs.SetResult(value);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }

            // it is important that the Remove() happens outside the lock(_provisions) above,
            // so that the provider does not run within the lock
            lock (_provisions)
            {
                _provisions.Remove(key);
            }
            return tcs.Task;
        }
    }
}
