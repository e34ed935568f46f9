/*
 * The engine's entry point for this extension. Initialize builds a private DI container with the
 * engine, lock provider and logger factory, registers this assembly's actions through
 * AddWorkflowActions, and returns them resolved from that container. The container lives until
 * Dispose. Cleanup and the thread hooks do nothing.
 */
using System.Collections.Generic;
using System.Reflection;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Processes;

public sealed class WorkflowExtensionProcesses : IWorkflowExtension
{
	/// <summary>
	/// Null until Initialize runs; Dispose handles that with the null-conditional call.
	/// </summary>
	private ServiceProvider _serviceProvider;

	public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine,
		ILockProvider lockProvider, ILoggerFactory loggerFactory)
	{
		var serviceCollection = new ServiceCollection();

		serviceCollection.AddSingleton(engine);
		serviceCollection.AddSingleton(lockProvider);
		serviceCollection.AddSingleton(loggerFactory);
		// AddLogging provides the ILogger<T> instances that the action constructors take.
		serviceCollection.AddLogging();

		serviceCollection.AddWorkflowActions(Assembly.GetExecutingAssembly());

		_serviceProvider = serviceCollection.BuildServiceProvider();
		return _serviceProvider.GetServices<IWorkflowExtensionAction>();
	}

	public void Cleanup()
	{
	}

	public int GetMaxThreads() => -1;

	public void InitializeThread(object param)
	{
	}

	public void FinalizeThread(object param)
	{
	}

	public void Dispose() => _serviceProvider?.Dispose();
}
