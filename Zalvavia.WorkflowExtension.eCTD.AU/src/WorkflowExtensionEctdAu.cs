/*
 * Initialize builds a dependency-injection container holding the engine, lock provider, a
 * BackboneManager and logging, registers the actions found in this assembly, and returns them
 * resolved from it; Dispose releases the container.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.AU;

public sealed class WorkflowExtensionEctdAu : IWorkflowExtension
{
    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine,
        ILockProvider lockProvider,
        ILoggerFactory loggerFactory)
    {
        var services = new ServiceCollection();
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton<IBackboneManager, BackboneManager>();
        services.AddSingleton(loggerFactory);
        services.AddLogging();
        // Each action's constructor arguments come from this container, so any new action
        // dependency must be registered before BuildServiceProvider.
        services.AddWorkflowActions(typeof(WorkflowExtensionEctdAu).Assembly);
        _serviceProvider = services.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads() => -1;

    public void InitializeThread(object? param = null)
    {
    }

    public void FinalizeThread(object? param = null)
    {
    }

    public void Dispose()
    {
        // The provider is null until Initialize has run.
        _serviceProvider?.Dispose();
    }
}
