/*
 * Keeps a keyed map of entities, and subclasses decide each item's key through GetKeyForItem.
 * Every add, set, remove and lookup locks the map itself. That same object is exposed as SyncRoot,
 * so a caller can hold the one lock across several calls. Enumeration yields the map's values
 * directly.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zalvavia.Data.Entity
{
	/// <summary>
	/// A Map of Id's to Entity Instances current as of the last operation
	/// against the database.
	/// </summary>
    public abstract class EntityStore<K, T> : IEnumerable<T>
	{
        protected Dictionary<K, T> _EntityMap = new();

		/// <summary>
		/// Add, Set and Remove call this to derive the dictionary key, so an item must yield the
		/// same key on Remove as it did when it was stored.
		/// </summary>
		protected abstract K GetKeyForItem(T item);

		/// <summary>
		/// Returns the same object that every member locks on.
		/// </summary>
		public object SyncRoot => _EntityMap;

        public T this[K key]
		{
			get
			{
                lock (_EntityMap)
                {
                    // A null key gives default rather than throwing; a key not in the map throws
                    // KeyNotFoundException from the dictionary.
                    return key == null ? default : _EntityMap[key];
                }
			}
		}

		public virtual void Add(T item)
		{
            lock (_EntityMap)
            {
                // Dictionary.Add throws if the key is already present, whereas Set replaces the
                // stored item.
                _EntityMap.Add(GetKeyForItem(item), item);
            }
		}

		public void AddRange(IEnumerable<T> items)
		{
            // The lock is held for the whole loop, and lock is reentrant, so the nested lock in
            // Add succeeds; if one Add throws, items added before it stay in the map.
            lock (_EntityMap)
            {
                foreach (var item in items)
                {
                    this.Add(item);
                }
            }
		}

		public virtual void Set(T item)
		{
            lock (_EntityMap)
            {
                _EntityMap[GetKeyForItem(item)] = item;
            }
		}

		public void SetRange(IEnumerable<T> items)
		{
            lock (_EntityMap)
            {
                foreach (var item in items)
                {
                    this.Set(item);
                }
            }
		}

		public virtual void Remove(T item)
		{
            lock (_EntityMap)
            {
                // Removing an item whose key is absent does nothing.
                _EntityMap.Remove(GetKeyForItem(item));
            }
		}

		public void RemoveRange(IEnumerable<T> items)
		{
            lock (_EntityMap)
            {
                foreach (var item in items)
                {
                    this.Remove(item);
                }
            }
		}

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			// Enumerates the dictionary's live value collection, so changing the map while
			// enumerating makes the enumerator throw.
			return _EntityMap.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		public bool Contains(K key)
		{
            lock (_EntityMap)
            {
                return _EntityMap.ContainsKey(key);
            }
		}


		public virtual void Clear()
		{
			lock (_EntityMap)
			{
				_EntityMap.Clear();
			}
		}

		public bool TryGet(K key, out T item)
		{
			lock (_EntityMap)
			{
				return _EntityMap.TryGetValue(key, out item);
			}
		}
	}
}
