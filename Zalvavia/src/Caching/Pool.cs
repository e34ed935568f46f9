/*
 * Lends out at most one factory-made value per key at a time, keeping checked-out ("hot") values
 * apart from idle ("cold") ones that wait in push order for reuse. Aquire blocks until the key is
 * free and the hot count is under its cap, then reuses the cold value or evicts the oldest cold
 * values to fit the total size before calling the factory. Release either disposes the value or
 * parks it as cold, then wakes waiters. All state sits behind one lock with Monitor wait and
 * pulse, and a self-rearming one-shot timer disposes cold values older than the lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalvavia.Caching
{
    public class Pool<TKey, TValue> : IDisposable where TValue : class
    {
        private readonly int _maxSize;
        private readonly int _maxHot;
        private readonly TimeSpan _lifeTime;
        private readonly TimeSpan _cleanupInterval;
        private readonly Func<TKey, TValue> _valueFactory;
        private bool _disposed;

        private readonly Dictionary<TKey, TValue> _hotItems = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TKey, ColdItem> _coldItems = new Dictionary<TKey, ColdItem>();
        /// <summary>
        /// Cold keys, oldest push first; eviction and expiry always take from the front.
        /// </summary>
        private readonly LinkedList<TKey> _coldOrder = new LinkedList<TKey>();
        private readonly object _sync = new object();


        public Pool(int maxSize, int maxHot, TimeSpan lifeTime, TimeSpan cleanupInterval, Func<TKey, TValue> valueFactory)
        {
            if(maxSize < 1)
                throw new ArgumentOutOfRangeException("maxSize");

            if(maxHot > maxSize || maxHot < 1)
                throw new ArgumentOutOfRangeException("maxHot");

            _maxSize = maxSize;
            _maxHot = maxHot;
            _lifeTime = lifeTime;
            _cleanupInterval = cleanupInterval;
            _valueFactory = valueFactory;

            StartCleanupTimer();
        }

        public TValue Aquire(TKey key)
        {
            lock(_sync)
            {
                if(_disposed)
                    throw new ObjectDisposedException("Pool");

                // One checkout per key and at most _maxHot overall; waiters rely on Release or
                // Dispose pulsing the lock.
                while(_hotItems.ContainsKey(key) || _hotItems.Count >= _maxHot)
                {
                    Monitor.Wait(_sync);
                    if(_disposed)
                        throw new ObjectDisposedException("Pool");
                }

                var item = PopColdItem(key);

                if(item == null)
                {
                    // With maxSize 3, one hot and two cold, a new key sees 1+2 >= 3, disposes the
                    // oldest cold value, then sees 1+1 < 3 and stops.
                    while(_coldItems.Count + _hotItems.Count >= _maxSize && _coldItems.Count > 0)
                        TryDispose(PopColdItem(_coldOrder.First.Value) as IDisposable);

                    // The factory runs under the lock, and if it throws nothing is added to the
                    // hot set.
                    item = _valueFactory(key);
                }

                _hotItems.Add(key, item);
                return item;
            }
        }

        public void Release(TKey key, bool dispose)
        {
            lock(_sync)
            {
                if(_disposed)
                    throw new ObjectDisposedException("Pool");

                // The indexer throws KeyNotFoundException if the key is not checked out.
                var item = _hotItems[key];
                _hotItems.Remove(key);

                if(dispose)
                    TryDispose(item as IDisposable);
                else
                    PushColdItem(key, item);

                // PulseAll, not Pulse, because both Aquire and Remove callers may be waiting on
                // different conditions.
                Monitor.PulseAll(_sync);
            }
        }

        public void Remove(TKey key)
        {
            lock(_sync)
            {
                if(_disposed)
                    throw new ObjectDisposedException("Pool");

                // Remove waits for the key to be released and then disposes its cold value, if
                // any.
                while(_hotItems.ContainsKey(key))
                {
                    Monitor.Wait(_sync);
                    if(_disposed)
                        throw new ObjectDisposedException("Pool");
                }

                TryDispose(PopColdItem(key) as IDisposable);
            }
        }

        void StartCleanupTimer()
        {
            if(_cleanupInterval <= TimeSpan.Zero)
                return;

            // This constructor passes the timer itself as callback state, so the next run can
            // dispose it.
            var timer = new Timer(CleanupTimerProc);
            // An infinite period makes the timer fire once; CleanupTimerProc starts a new one
            // after each run.
            timer.Change(_cleanupInterval, TimeSpan.FromMilliseconds(-1));
        }

        void CleanupTimerProc(object state)
        {
            TryDispose(state as IDisposable);

            lock(_sync)
            {
                if(_disposed)
                    return;

                // Because cold keys are appended when created, the first unexpired one ends the
                // scan.
                while(_coldItems.Count > 0 && DateTime.UtcNow - _coldItems[_coldOrder.First.Value].Created > _lifeTime)
                    TryDispose(PopColdItem(_coldOrder.First.Value) as IDisposable);
            }

            StartCleanupTimer();
        }

        TValue PopColdItem(TKey key)
        {
            ColdItem coldItem;

            if(_coldItems.TryGetValue(key, out coldItem))
            {
                _coldItems.Remove(key);
                _coldOrder.Remove(key);

                return coldItem.Item;
            }

            return default(TValue);
        }

        void PushColdItem(TKey key, TValue item)
        {
            // An existing cold entry is kept, so its Created time is not refreshed.
            if(_coldItems.ContainsKey(key))
                return;

            _coldItems.Add(key, new ColdItem(item));
            _coldOrder.AddLast(key);
        }

        /// <summary>
        /// Exceptions from Dispose are swallowed so eviction and shutdown loops keep going.
        /// </summary>
        void TryDispose(IDisposable disposable)
        {
            if(disposable == null)
                return;

            try
            {
                disposable.Dispose();
            }
            catch { }
        }

        #region -->> IDisposable Members <<--

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only cold values are disposed here; hot values stay with their callers, and waiters wake
        /// to an ObjectDisposedException.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if(_disposed)
                return;

            lock(_sync)
            {
                if(_disposed)
                    return;

                try
                {
                    foreach(var key in _coldItems.Keys)
                        TryDispose(_coldItems[key].Item as IDisposable);
                }
                catch { }

                _disposed = true;
                Monitor.PulseAll(_sync);
            }
        }

        ~Pool()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Created is stamped when a value goes cold and drives expiry in CleanupTimerProc.
        /// </summary>
        class ColdItem
        {
            public TValue Item { get; private set; }
            public DateTime Created { get; private set; }

            public ColdItem(TValue item)
            {
                Item = item;
                Created = DateTime.UtcNow;
            }
        }
    }
}
