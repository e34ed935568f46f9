/*
 * Builds a dependency-injection container from the engine, lock provider and logger factory,
 * registers the workflow actions of this assembly, and returns the actions it resolves.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.CVM;

public sealed class WorkflowExtensionCVM: IWorkflowExtension
{
	/// <summary>
	/// The provider created in Initialize owns the resolved actions and is kept here so Dispose can
	/// release it.
	/// </summary>
	private ServiceProvider _serviceProvider;

	public IEnumerable<IWorkflowExtensionAction> Initialize(
		IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
	{
		var serviceCollection = new ServiceCollection();
		serviceCollection.AddSingleton(engine);
		serviceCollection.AddSingleton(lockProvider);
		serviceCollection.AddSingleton(loggerFactory);
		serviceCollection.AddLogging();
		serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionCVM).Assembly);
		_serviceProvider = serviceCollection.BuildServiceProvider();

		// Returns whatever AddWorkflowActions registered as IWorkflowExtensionAction, built by
		// this provider.
		return _serviceProvider.GetServices<IWorkflowExtensionAction>();
	}

	public void Cleanup()
	{
	}

	public int GetMaxThreads()
	{
		return -1;
	}

	public void InitializeThread(object param) { }

	public void FinalizeThread(object param) { }

	public void Dispose()
	{
		// The null check covers a Dispose call when Initialize never ran.
		_serviceProvider?.Dispose();
	}
}
