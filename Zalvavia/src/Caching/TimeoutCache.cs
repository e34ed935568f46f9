/*
 * Thread-safe key-value cache with sliding expiration, where an entry expires once its lifetime
 * passes without a read. Every access to the entries runs under a lock on _sync. TryGet drops an
 * expired entry it finds, and Put sweeps out all expired entries at most once per cleanup delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Caching;

public class TimeoutCache<TKey, TValue> : Cache<TKey, TValue>
{
  private readonly Dictionary<TKey, Entry> _items;
  private readonly TimeSpan _lifeTime;
  private DateTime _lastCleanup;
  private readonly TimeSpan _cleanupDelay;
  private readonly object _sync = new();

  public TimeoutCache(TimeSpan lifeTime, TimeSpan cleanupDelay) : this(lifeTime)
  {
    _cleanupDelay = cleanupDelay;
  }

  public TimeoutCache(TimeSpan lifeTime)
    : base(0)
  {
    _items = new();
    _lifeTime = lifeTime;
    _cleanupDelay = TimeSpan.Zero;
    _lastCleanup = DateTime.UtcNow;
  }

  /// <summary>
  /// Includes expired entries that no sweep or lookup has removed yet.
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

  public override bool TryGet(TKey key, out TValue value)
  {
    lock (_sync)
    {
      if (!_items.TryGetValue(key, out Entry e))
      {
        value = default;
        return false;
      }

      // IsExpired reads LastAccessTime directly, so this check does not extend the entry's life.
      if (IsExpired(e))
      {
        _items.Remove(key);
        value = default;
        return false;
      }

      // Reading Value restamps the entry: with a 10-minute lifetime, a read at minute 9 keeps it
      // valid until minute 19.
      value = e.Value;

      return true;
    }
  }

  public override void Put(TKey key, TValue value)
  {
    lock (_sync)
    {
      // With the default zero delay, nearly every Put sweeps the whole dictionary.
      if ((DateTime.UtcNow - _lastCleanup) > _cleanupDelay)
      {
        // Keys are copied first because a dictionary cannot be changed while it is being
        // enumerated.
        var removeKeys = _items.Where(kv => IsExpired(kv.Value)).Select(kv => kv.Key).ToArray();
        foreach (TKey expiredKey in removeKeys)
        {
          _items.Remove(expiredKey);
        }

        _lastCleanup = DateTime.UtcNow;
      }

      _items[key] = new Entry(value);
    }
  }

  public override void Remove(TKey key)
  {
    lock (_sync)
    {
      if (_items.ContainsKey(key))
      {
        _items.Remove(key);
      }
    }
  }

  public override void Clear()
  {
    lock (_sync)
    {
      _items.Clear();
    }
  }

  public void RemoveAll(Func<TKey, bool> matching = null)
  {
    if (matching == null)
    {
      Clear();

      return;
    }

    lock (_sync)
    {
      var keys = _items.Keys.Where(matching).ToList();

      foreach (var key in keys)
      {
        _items.Remove(key);
      }
    }
  }

  private bool IsExpired(Entry entry)
  {
    // The comparison is strict, so an entry is still valid at exactly LastAccessTime plus the
    // lifetime.
    return entry.LastAccessTime + _lifeTime < DateTime.UtcNow;
  }

  private class Entry
  {
    private readonly TValue _value;

    public Entry(TValue value)
    {
      LastAccessTime = DateTime.UtcNow;
      _value = value;
    }

    public TValue Value
    {
      get
      {
        LastAccessTime = DateTime.UtcNow;

        return _value;
      }
    }

    public DateTime LastAccessTime { get; private set; }
  }
}
