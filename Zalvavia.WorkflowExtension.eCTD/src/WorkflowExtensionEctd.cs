/*
 * Entry point that the workflow engine initializes. It builds a dependency injection container
 * holding the engine, lock provider, logger factory, logging and a singleton backbone manager,
 * registers the actions found in this assembly, and returns the resolved actions. The container is
 * kept in a field so that Dispose can release it.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD;

public sealed class WorkflowExtensionEctd : IWorkflowExtension, IDisposable
{
    private ServiceProvider _serviceProvider;

    #region IWorkflowExtension Members

    public IEnumerable<IWorkflowExtensionAction> Initialize(
        IWorkflowEngine engine,
        ILockProvider lockProvider,
        ILoggerFactory loggerFactory)
    {
        // clear any pre-existing data used by actions in this extension
        engine.GetVariable<SortedDictionary<string, string>>(
            "r_app_sequence_folders_combined", null)?.Clear();

        ServiceCollection serviceCollection = new();
        // Registered as instances, so every action receives the same objects the engine passed in.
        _ = serviceCollection.AddSingleton(engine);
        _ = serviceCollection.AddSingleton(lockProvider);
        _ = serviceCollection.AddSingleton(loggerFactory);
        _ = serviceCollection.AddSingleton<IBackboneManager,
            BackboneManager>();
        _ = serviceCollection.AddLogging();
        _ = serviceCollection.AddWorkflowActions(GetType().Assembly);

        // All actions resolve from this provider and share its single BackboneManager, so any
        // state kept there is shared between them.
        _serviceProvider = serviceCollection.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    #endregion IWorkflowExtension Members

    #region WorkflowExtension Members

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

    #endregion WorkflowExtension Members

    #region IDisposable Members

    public void Dispose()
    {
        // Null-conditional, so calling Dispose before Initialize does nothing.
        _serviceProvider?.Dispose();
    }

    #endregion IDisposable Members
}
