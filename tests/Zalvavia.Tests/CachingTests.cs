/*
 * Exercises the caching types. An async provider must pass its value factory's exception through
 * unchanged. An LRU cache must refresh an entry when it is read. An LFU cache's Count must match
 * its contents after Remove races with Put and TryGet. A pool's Dispose must release a thread
 * blocked in Aquire. A SessionCache must not stay reachable once the caller drops it.
 */
using System.Runtime.CompilerServices;
using Zalvavia.Caching;

namespace Zalvavia.Tests;

public class CachingTests
{
    [Fact]
    public async Task CachedValueProviderAsync_passes_on_the_providers_own_exception()
    {
        var provider = new CachedValueProviderAsync<string, string>(new LRUCache<string, string>(10),
            key => Task.FromException<string>(new InvalidOperationException("no " + key)));

        // The awaited exception is the provider's own type and message, not a wrapper around it.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.Get("a"));
        Assert.Equal("no a", ex.Message);
    }

    [Fact]
    public void LRUCache_read_item_survives_and_the_next_oldest_is_evicted()
    {
        var cache = new LRUCache<string, int>(3);
        cache.Put("a", 1);
        cache.Put("b", 2);
        cache.Put("c", 3);

        // Reading a marks it as most recently used, so with capacity 3 the put of d evicts b, the
        // oldest unread entry.
        Assert.True(cache.TryGet("a", out _));
        cache.Put("d", 4);

        Assert.True(cache.TryGet("a", out var a));
        Assert.Equal(1, a);
        Assert.False(cache.TryGet("b", out _));
        Assert.Equal(3, cache.Count);
    }

    [Fact]
    public void LFUCache_Remove_while_another_thread_puts_and_reads_keeps_the_cache_whole()
    {
        var cache = new LFUCache<int, int>(50);
        var errors = 0;
        var start = new Barrier(2);

        // Both loops meet at the barrier so they overlap. Each then runs for one second, or until
        // any step has thrown.
        Task Run(Action<Random> step, int seed) => Task.Factory.StartNew(() =>
        {
            var random = new Random(seed);
            start.SignalAndWait();
            var end = DateTime.UtcNow.AddSeconds(1);
            while (DateTime.UtcNow < end && errors == 0)
                try { step(random); }
                catch { Interlocked.Increment(ref errors); }
        }, TaskCreationOptions.LongRunning);

        Task.WaitAll(
            Run(r => { cache.Put(r.Next(100), 1); cache.TryGet(r.Next(100), out _); }, 1),
            Run(r => cache.Remove(r.Next(100)), 2));

        Assert.Equal(0, errors);
        // Keys are drawn from 0 to 99, so counting the keys found over that range must give Count
        // if the entries and their bookkeeping agree.
        Assert.Equal(cache.Count, Enumerable.Range(0, 100).Count(k => cache.TryGet(k, out _)));
    }

    [Fact]
    public void Pool_dispose_wakes_a_thread_waiting_in_Aquire()
    {
        var pool = new Pool<string, object>(2, 2, TimeSpan.FromMinutes(1), TimeSpan.Zero, key => new object());
        // The second Aquire of key a blocks, and the waiter below relies on that.
        pool.Aquire("a");

        Exception error = null;
        var waiter = new Thread(() =>
        {
            try { pool.Aquire("a"); }
            catch (Exception ex) { error = ex; }
        }) { IsBackground = true };
        waiter.Start();
        // Dispose must come only after the waiter is blocked; otherwise the test would not cover
        // waking a waiting thread.
        while ((waiter.ThreadState & ThreadState.WaitSleepJoin) == 0)
            Thread.Sleep(10);

        pool.Dispose();

        // The five-second bound keeps a waiter that never wakes from hanging the test run.
        Assert.True(waiter.Join(TimeSpan.FromSeconds(5)));
        Assert.IsType<ObjectDisposedException>(error);
    }

    [Fact]
    public void SessionCache_can_be_collected_once_unreferenced()
    {
        var cache = CreateUnreferencedSessionCache();

        // Collection may need several passes, so the loop runs up to 50 rounds and drains
        // finalizers between them.
        for (var i = 0; i < 50 && cache.IsAlive; i++)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread.Sleep(20);
        }

        Assert.False(cache.IsAlive);
    }

    /// <summary>
    /// NoInlining keeps the only strong reference in this helper's frame, so the caller's locals
    /// cannot keep the cache alive.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference CreateUnreferencedSessionCache()
    {
        return new WeakReference(new SessionCache(TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(10)));
    }
}
