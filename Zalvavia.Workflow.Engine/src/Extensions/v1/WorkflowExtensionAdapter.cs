/*
 * Wraps a v1 contract extension so the engine can treat it as one of its own extensions.
 * Initialize hands the extension a WorkflowEngineAdapter around the engine container and wraps
 * each returned action, with this adapter recorded as its owner. The thread, cleanup and dispose
 * calls are forwarded unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Extensions.v1;

/// <inheritdoc />
public class WorkflowExtensionAdapter : IWorkflowExtension, IDisposable
{
    private readonly ExtensionContracts.v1.IWorkflowExtension _baseExtension;

    public WorkflowExtensionAdapter(ExtensionContracts.v1.IWorkflowExtension baseExtension)
    {
        _baseExtension = baseExtension;
    }

    public IEnumerable<IWorkflowExtensionAction> Initialize(IEngineContainer engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        // The base Initialize runs immediately, but Select is deferred. Each enumeration of the
        // result therefore creates new action adapter instances.
        return _baseExtension
            .Initialize(new WorkflowEngineAdapter(engine), lockProvider, loggerFactory)
            .Select<ExtensionContracts.v1.IWorkflowExtensionAction, WorkflowExtensionActionAdapter>(action =>
            {
                return new WorkflowExtensionActionAdapter(this, action);
            });
    }

    public int GetMaxThreads() => _baseExtension.GetMaxThreads();

    public void Cleanup() => _baseExtension.Cleanup();

    public void InitializeThread(object param) => _baseExtension.InitializeThread(param);

    public void FinalizeThread(object param) => _baseExtension.FinalizeThread(param);

    public void Dispose() => _baseExtension.Dispose();

    /// <inheritdoc />
    public override string ToString() => $"Contracts V1 Extension Adapter for '{_baseExtension.GetType().FullName}'";
}
