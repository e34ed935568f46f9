/*
 * Disposable extension returning its actions from Initialize, with Cleanup, a thread limit, and
 * per-thread setup and teardown hooks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Extensions;

public interface IWorkflowExtension : IDisposable
{
    IEnumerable<IWorkflowExtensionAction> Initialize(IEngineContainer engine, ILockProvider lockProvider, ILoggerFactory loggerFactory);

    void Cleanup();

    public int GetMaxThreads();

    void InitializeThread(object? param);

    void FinalizeThread(object? param);
}
