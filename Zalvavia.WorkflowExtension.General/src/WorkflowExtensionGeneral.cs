/*
 * Builds a private dependency-injection container when the engine loads the extension and returns
 * every workflow action found in this assembly, resolved from that container. Dispose releases the
 * container.
 */
namespace Zalvavia.Workflow.Extension.General;

using Engine.ExtensionContracts.v1;
using Engine.ExtensionContracts.v1.Utilities;
using Backbones;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public sealed class WorkflowExtensionGeneral : IWorkflowExtension
{
	private ServiceProvider _serviceProvider = null!;

	public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider,
		ILoggerFactory loggerFactory)
	{
		var serviceCollection = new ServiceCollection();

		serviceCollection.AddSingleton(engine);
		serviceCollection.AddSingleton(lockProvider);
		serviceCollection.AddSingleton<IBackboneManager, BackboneManager>();
		// The host's logger factory is registered before AddLogging so that it is kept, because
		// AddLogging only adds services not yet registered. The actions' ILogger<T> therefore
		// write through the host.
		serviceCollection.AddSingleton(loggerFactory);

		serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionGeneral).Assembly);
		serviceCollection.AddLogging();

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
