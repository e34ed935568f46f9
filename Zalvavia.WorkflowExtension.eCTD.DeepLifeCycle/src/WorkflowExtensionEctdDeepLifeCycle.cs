using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle;

/// <summary>
/// This extension offers a deep-check for life cycle attribute values.<para/>
/// <br/>
/// Operationally, these scans mostly are not needed as standard Checks should be identifying deviating operations.<para/>
/// <br/>
/// For very unusual files, which are e.g. very deeply appended, an advanced check might be needed in future.<para/>
/// </summary>
public sealed class WorkflowExtensionEctdDeepLifeCycle : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// Static and shared by all actions and threads; Initialize swaps in a fresh map, dropping
    /// tables from earlier runs.
    /// </summary>
    public static Dictionary<string, Dictionary<string, HistoryTableLcm>> LcmBackbones = new();

    /// <summary>
    /// Registers the engine, locks and logging as singletons so every action resolves the same
    /// instances.
    /// </summary>
    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var services = new ServiceCollection();
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton(loggerFactory);
        services.AddSingleton<IBackboneManager, BackboneManager>();
        services.AddLogging();
        services.AddWorkflowActions(typeof(WorkflowExtensionEctdDeepLifeCycle).Assembly);

        // Clearing before replacing also empties the old map for anyone still holding a reference
        // to it.
        LcmBackbones.Clear();
        LcmBackbones = new Dictionary<string, Dictionary<string, HistoryTableLcm>>();

        _serviceProvider = services.BuildServiceProvider();

        // Load all actions in this assembly through the provided extension method
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    /// <summary>
    /// Cleanup any resources.
    /// </summary>
    public void Cleanup()
    {
    }

    /// <summary>
    /// -1 allows unlimited threads
    /// </summary>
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
