/*
 * Entry point of the extension. Initialize builds a dependency injection container holding the
 * engine, the lock provider and the logger factory, registers the workflow actions found in this
 * assembly, and returns them to the engine. The container is kept so that Dispose can release it.
 * Cleanup and the thread hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public sealed class WorkflowExtensionJobHandling : IWorkflowExtension, IDisposable
{
    /// <summary>
    /// Null until Initialize runs; Dispose allows for that.
    /// </summary>
    private ServiceProvider _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(engine);
        serviceCollection.AddSingleton(lockProvider);
        serviceCollection.AddSingleton(loggerFactory);
        // AddLogging supplies typed ILogger<T> instances to the actions. It only adds a logger
        // factory when none is registered, so those loggers come from the engine's factory added
        // above.
        serviceCollection.AddLogging();
        serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionJobHandling).Assembly);
        _serviceProvider = serviceCollection.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads()
    {
        return -1;
    }

    public void InitializeThread(object param)
    {
    }

    public void FinalizeThread(object param)
    {
    }

    public void Dispose()
    {
        _serviceProvider?.Dispose();
    }
}
