/*
 * Caps the number of concurrently running workflow background threads at the constructor's
 * maxThreads. StartThread blocks the caller until a semaphore slot is free, then starts a named
 * thread. The slot is released when the thread's action finishes.
 */
namespace Zalvavia.Workflow.Engine;

using System;
using System.Threading;
using Microsoft.Extensions.Logging;

/// <summary>
/// <inheritdoc cref="IThreadManager"/>
/// </summary>
public class ThreadManager(
    ILogger<ThreadManager> logger,
    IEngineContainer engine,
    int maxThreads
) : IThreadManager
{
    private readonly ILogger<ThreadManager> _logger = logger;
    private readonly IEngineContainer _engine = engine;

    private readonly int _maxThreads = maxThreads;

    /// <summary>
    /// The initial count equals maxThreads, so ThreadCount is the number of slots in use: with 4
    /// slots and 3 still free, it reports 1.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(maxThreads);
    private long _threadCounter;

    /// <inheritdoc/>
    public int ThreadCount => _maxThreads - _semaphore.CurrentCount;

    /// <inheritdoc/>
    public bool IsMultithreadingEnabled => _maxThreads > 0;

    /// <inheritdoc/>
    public void StartThread(Action<object?> action, object? parameter = null)
    {
        // There is a chance that the execution is aborted before the semaphore is entered.
        // To ensure execution does not continue we use separate check for the status.
        _semaphore.Wait();

        try
        {
            // This is checked after the wait, because the engine may abort while the caller is
            // blocked. No thread will release this slot, so it is released here.
            if (_engine.IsAborted)
            {
                _semaphore.Release();
                return;
            }

            long threadNumber = Interlocked.Increment(ref _threadCounter);

            Thread thread = new((object? obj) =>
            {
                try
                {
                    action(obj);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unhandled exception in background thread.");
                }
                finally
                {
                    // Runs even when the action throws, so a failing action still frees its slot.
                    _semaphore.Release();
                }
            })
            {
                Name = "Workflow Engine Thread " + threadNumber
            };

            thread.Start(parameter);
        }
        catch
        {
            // If creating or starting the thread throws, no thread will release the slot, so it is
            // released here. The exception is not rethrown.
            _semaphore.Release();
        }
    }
}
