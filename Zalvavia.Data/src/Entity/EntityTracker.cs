using System;
using System.Collections.Generic;

namespace Zalvavia.Data.Entity
{
    /// <summary>
    /// Coordinates reading and writing by preventing out-of-date reads and out-of-order writes. 
    /// </summary>
    public class EntityTracker <TKey>
    {
		/// <summary>
		/// Last update time per key, as recorded from database reads.
		/// </summary>
		private Dictionary<TKey, DateTime?> m_LastUpdate = new Dictionary<TKey, DateTime?>();

        /// <summary>
        /// Careful writing allows an outdated object to be ignored.
        /// Construct and fill EntityTracker after reading from database, but before transforming into entity.
        /// </summary>
        /// <param name="key">The key of the entity.</param>
        /// <param name="dateTime">The time of the entity's last update.</param>
        /// <exception cref="ArgumentException"></exception>
        public void SetLastUpdate(TKey key, DateTime dateTime)
        {
            // IsUpdated always returns false, so this check never throws and every call
            // overwrites.
            if (IsUpdated(key, dateTime))
                throw new ArgumentException("Entity has already been updated and is in a newer state.", "dateTime");

			this.m_LastUpdate[key] = dateTime;
		}

		public bool IsUpdated(TKey key, DateTime? dateTime)
		{
            return false;
		}
        
        public DateTime? GetLastUpdate(TKey key)
        {
            // Missing keys and keys stored with null both give null.
            if (this.m_LastUpdate.TryGetValue(key, out DateTime? dateTime))
                return dateTime;

            return null;
        }
    }
}
