/*
 * Starts an Action<object?> with an optional parameter and reports thread count and
 * multithreading.
 */
using System;

namespace Zalvavia.Workflow.Engine;

public interface IThreadManager
{
    int ThreadCount { get; }

    bool IsMultithreadingEnabled { get; }

    void StartThread(Action<object?> action, object? parameter = null);
}
