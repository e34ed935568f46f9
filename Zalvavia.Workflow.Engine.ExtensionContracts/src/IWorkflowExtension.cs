/*
 * Contract a plug-in implements: Initialize receives the engine, a lock provider and a logger
 * factory and returns the actions it offers. Thread hooks, a maximum thread count, Cleanup and
 * Dispose complete it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IWorkflowExtension : IDisposable
    {
        IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory);
        void Cleanup();
        int GetMaxThreads();
        void InitializeThread(object param);
        void FinalizeThread(object param);
    }
}
