/*
 * Builds the extension's own dependency injection container and hands the engine the
 * IWorkflowExtensionAction services it resolves. Initialize has to run before the actions are
 * used. It registers the engine, lock provider, logger factory and a backbone manager as
 * singletons. Dispose releases the container built there.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.CA;

public sealed class WorkflowExtensionEctdCa : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        // Empties the engine's shared dictionary stored under r_app_sequence_folders_combined
        // before any action runs; when the variable is unset, the ?. operator skips the call.
        engine.GetVariable<SortedDictionary<string, string>>("r_app_sequence_folders_combined", null)?.Clear();

        var services = new ServiceCollection();
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton(loggerFactory);
        services.AddSingleton<IBackboneManager, BackboneManager>();
        services.AddLogging();
        services.AddWorkflowActions(typeof(WorkflowExtensionEctdCa).Assembly);

        _serviceProvider = services.BuildServiceProvider();

        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads() => -1;

    public void InitializeThread(object? param)
    {
    }

    public void FinalizeThread(object? param)
    {
    }

    public void Dispose()
    {
        _serviceProvider?.Dispose();
    }
}
