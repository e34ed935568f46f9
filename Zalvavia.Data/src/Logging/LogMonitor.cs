using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// Monitors the start and stop times of sql statements to establish query execution times.
    /// </summary>
    internal class LogMonitor
    {
        /// <summary>
        /// Maps each started id to the stopwatch tick count at which it was added.
        /// </summary>
        private readonly Dictionary<Guid, long> _Items;
        private readonly Stopwatch _Watch;
        /// <summary>
        /// Pruning starts at twice this count and keeps the newest this many entries.
        /// </summary>
        private const int MAX_ITEM_COUNT = 1000;

        public LogMonitor()
        {
            _Items = new Dictionary<Guid, long>();
            _Watch = new Stopwatch();
            _Watch.Start();
        }

        /// <summary>
        /// Adds key to start tracking execution time for the specified key.
        /// </summary>
        public void Add(Guid id)
        {
            lock (_Items)
            {
                // Drop the oldest keys that were never stopped.
                if (_Items.Count >= MAX_ITEM_COUNT * 2)
                {
                    // Keeps the 1000 highest start ticks, the most recent, and removes the rest,
                    // so 2000 entries shrink to 1000.
                    _Items.OrderByDescending(kv => kv.Value).Skip(MAX_ITEM_COUNT).Select(kv => kv.Key).ToList().ForEach((staleId) => _Items.Remove(staleId));
                }

                // A repeated Add for the same id keeps the first start time.
                if (!_Items.ContainsKey(id))
                    _Items.Add(id, _Watch.ElapsedTicks);
            }
        }

        /// <summary>
        /// Gets the timespan since the Add method was called with the specified key.
        /// </summary>
        public long Get(Guid id, bool remove)
        {
            // Returned when the id was never added, was already removed or was pruned.
            long elapsedMicroseconds = -1;
            lock (_Items)
            {
                if (_Items.ContainsKey(id))
                {
                    // convert to microseconds
                    elapsedMicroseconds = (_Watch.ElapsedTicks - _Items[id]) * 1000000 / Stopwatch.Frequency;
                    // Leaving the id in place lets later calls measure again from the same start.
                    if (remove) _Items.Remove(id);
                }
            }
            return elapsedMicroseconds;
        }
    }
}
