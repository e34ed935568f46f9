/*
 * Hosts the extension. Initialize builds a dependency-injection container from the services the
 * engine passes in and returns every IWorkflowExtensionAction resolved from it. The container is
 * kept so that Dispose can release it, and Dispose does nothing if Initialize was never called.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.WebServices;

public sealed class WorkflowExtensionWebServices : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;
    
    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var services = new ServiceCollection();

        // The engine's ILoggerFactory is registered before AddLogging, which only tries to add its
        // own. Loggers injected into actions therefore come from the engine's factory.
        services
            .AddSingleton(engine)
            .AddSingleton(lockProvider)
            .AddSingleton(loggerFactory)
            .AddLogging()
            .AddWorkflowActions(typeof(WorkflowExtensionWebServices).Assembly);
        
        _serviceProvider = services.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup() { }
    public int GetMaxThreads() => -1;

    public void InitializeThread(object param) { }
    public void FinalizeThread(object param) { }

    public void Dispose() => _serviceProvider?.Dispose();
}
