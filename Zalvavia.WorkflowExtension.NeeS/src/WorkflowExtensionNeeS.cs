/*
 * Sets up this extension's own dependency-injection container when the engine calls Initialize.
 * The engine, lock provider and logger factory are registered as singletons, logging is added, and
 * AddWorkflowActions registers the actions found in this assembly. The actions are then resolved
 * from the container and returned, so their constructors receive the registered engine. The thread
 * and cleanup hooks do nothing.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.NeeS;

/// <summary>
/// Contains NeeS actions.
/// </summary>
public sealed class WorkflowExtensionNeeS : IWorkflowExtension
{
    /// <summary>
    /// Stays null until Initialize runs. Dispose allows for that case.
    /// </summary>
    private ServiceProvider _serviceProvider;

    /// <inheritdoc/>
    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider,
        ILoggerFactory loggerFactory)
    {
        var services = new ServiceCollection();
        // Generic dependencies
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton(loggerFactory);
        services.AddLogging();
        // Generic actions
        services.AddWorkflowActions(typeof(WorkflowExtensionNeeS).Assembly);

        _serviceProvider = services.BuildServiceProvider();

        // Yields whatever AddWorkflowActions registered as IWorkflowExtensionAction.
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    /// <inheritdoc/>
    public void Cleanup()
    {
        // nop
    }

    /// <inheritdoc/>
    public int GetMaxThreads() => -1;

    /// <inheritdoc/>
    public void InitializeThread(object param)
    {
        // nop
    }

    /// <inheritdoc/>
    public void FinalizeThread(object param)
    {
        // nop
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposing the container releases the services it created. The null check covers Dispose
        // being called without a prior Initialize.
        _serviceProvider?.Dispose();
    }
}
