using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Zalvavia.Caching
{
    /// <summary>
    /// A cache of objects with a defined lifetime.
    /// </summary>
    public class SessionCache
    {

        /// <summary>
        /// Pairs an item with its timeout and optional cleanup action. Acquire and Release mark it
        /// in use or idle and reset its idle timer.
        /// </summary>
        private class ItemWrapper
        {
            private readonly object _Item;
            private readonly TimeSpan _Timeout;
            private readonly Action _Dispose;
            private DateTime _LastAccess;
            private bool _Locked;

            public object Item => _Item;

            public ItemWrapper(object item, TimeSpan timeout, Action dispose)
            {
                this._Item = item;
                this._Timeout = timeout;

                if (dispose != null)
                {
                    _Dispose = dispose;
                }
                else if (item is IDisposable)
                {
                    // If no action is given, a disposable item is disposed by itself. Otherwise
                    // nothing runs when the item is removed.
                    _Dispose = ((IDisposable)item).Dispose;
                }

                Unlock();
            }

            public void Lock()
            {
                _Locked = true;
                _LastAccess = DateTime.UtcNow;
            }

            public void Unlock()
            {
                _Locked = false;
                _LastAccess = DateTime.UtcNow;
            }

            public bool TryDispose(bool force)
            {
                // Only if the resource is not in use and the last Lock/Unlock is not recent...
                if (force || (!_Locked && DateTime.UtcNow - _LastAccess > _Timeout))
                {
                    // ... if there is an action to run for this resource, run it...
                    if (_Dispose != null)
                    {
                        // Errors during disposal are swallowed so the item is still removed from
                        // the collection.
                        try { _Dispose(); }
                        catch { }
                    }

                    // ... and remove from the list.
                    return true;
                }

                return false;
            }
        }

        public TimeSpan SessionTimeout { get; }
        public TimeSpan CleanupInterval { get; }

        public SessionCache()
            : this(TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(5))
        { }

        public SessionCache(TimeSpan timeout)
            : this(timeout, TimeSpan.FromSeconds(5))
        { }

        private readonly Dictionary<string, ItemWrapper> _Items = new Dictionary<string, ItemWrapper>();

        public SessionCache(TimeSpan timeout, TimeSpan cleanupInterval)
        {
            SessionTimeout = timeout;
            CleanupInterval = cleanupInterval;

            // Every instance starts its own background thread. The thread holds only a weak
            // reference to the cache and ends once the cache has been collected.
            var weak = new WeakReference<SessionCache>(this);
            new Thread(() => RunCollector(weak, cleanupInterval)) { IsBackground = true }.Start();
        }

        private static void RunCollector(WeakReference<SessionCache> weak, TimeSpan interval)
        {
            SessionCache cache;
            while (weak.TryGetTarget(out cache))
            {
                cache.CollectGarbage();
                cache = null;
                Thread.Sleep(interval);
            }
        }

        /// <summary>
        /// Adds an object to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="dispose">An action to call to dispose of the object.</param>
        /// <returns>The identifier of the resource in the collection.</returns>
        public string Add(object item, Action dispose)
        {
            var id = Guid.NewGuid().ToString("N");
            lock (_Items)
            {
                _Items[id] = new ItemWrapper(item, SessionTimeout, dispose);
            }

            return id;
        }

        /// <summary>
        /// Gets the object stored in the collection with the given identifier.
        /// </summary>
        /// <param name="id">The identifier of the item to extract.</param>
        /// <returns>The requested object or null if the object is not in the collection.</returns>
        public object Acquire(string id)
        {
            object item = null;
            lock (_Items)
            {
                if (_Items.ContainsKey(id))
                {
                    var wrapper = _Items[id];
                    // Acquire does not count callers; a single Release marks the item idle even if
                    // several callers acquired it.
                    wrapper.Lock();
                    item = wrapper.Item;
                }
            }
            return item;
        }

        /// <summary>
        /// Releases an item back to the collection.
        /// </summary>
        /// <param name="id">The item to release.</param>
        public void Release(string id)
        {
            lock (_Items)
            {
                if (_Items.ContainsKey(id))
                    _Items[id].Unlock();
            }
        }

        /// <summary>
        /// Removes and disposes an item from the cache.
        /// </summary>
        /// <param name="id">The identifier of the resource.</param>
        public void Remove(string id)
        {
            lock (_Items)
            {
                if (_Items.ContainsKey(id))
                {
                    var wrapper = _Items[id];
                    _Items.Remove(id);
                    wrapper.TryDispose(true);
                }
            }
        }

        /// <summary>
        /// The action executed by the cache's clean-up thread which removes expired items.
        /// </summary>
        private void CollectGarbage()
        {
            lock (_Items)
            {
                try
                {
                    // Find items to dispose of...
                    _Items.Keys.Where(key => _Items[key].TryDispose(false)).ToList()
                    // ... and remove them from the collection.
                    .ForEach(key => _Items.Remove(key));
                }
                catch { }
            }
        }
    }
}
