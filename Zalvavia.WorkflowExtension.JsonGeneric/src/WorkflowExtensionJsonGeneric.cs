using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

namespace Zalvavia.Workflow.Extension.JsonGeneric
{
    /// <summary>
    /// Workflow extension that contains generic actions used to handle JSON.
    /// </summary>
    public sealed class WorkflowExtensionJsonGeneric : IWorkflowExtension, IDisposable
    {
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes the workflow extension.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine"/>.</param>
        /// <param name="lockProvider">An instance of <see cref="ILockProvider"/>.</param>
        /// <param name="loggerFactory">An instance of <see cref="ILoggerFactory"/> that can be used to create a logger.</param>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            // Each Initialize call builds a private container, so actions resolve only the
            // services registered below.
            var serviceCollection = new ServiceCollection();

            // Registering these as instances makes the engine, lock provider and logger factory
            // injectable into action constructors.
            serviceCollection.AddSingleton(engine);
            serviceCollection.AddSingleton(lockProvider);
            serviceCollection.AddSingleton(loggerFactory);
            // AddLogging supplies ILogger<T> for action constructors such as
            // EscapeJsonStringAction.
            serviceCollection.AddLogging();

            // Registers the action types found in this assembly so GetServices can return them.
            serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionJsonGeneric).Assembly);

            // The provider is kept in a field so Dispose can release what it created.
            _serviceProvider = serviceCollection.BuildServiceProvider();

            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        #region Implementation of IWorkflowExtension

        /// <summary>
        /// Finalizes the workflow extension.
        /// </summary>
        public void Cleanup()
        {
        }

        /// <summary>
        /// Returns the maximum number of threads that the workflow extension support.
        /// </summary>
        /// <returns>
        /// The maximum number of threads (e.g. the number of 
        /// <see cref="WorkflowAction"/> instances that can be executed at any
        /// given point).
        /// </returns>
        public int GetMaxThreads()
        {
            return -1;
        }

        /// <summary>
        /// Optionally let actions allocate per-thread resources
        /// </summary>
        /// <param name="param">The object that is passed through to <see cref="WorkflowAction.Execute"/>.</param>
        public void InitializeThread(Object param)
        {
        }

        /// <summary>
        /// Optionally let actions free per-thread resources
        /// </summary>
        /// <param name="param">The object that is passed through to <see cref="WorkflowAction.Execute"/>.</param>
        public void FinalizeThread(Object param)
        {
        }

        #endregion
        public void Dispose()
        {
            // The null check covers Dispose being called before Initialize. Instances registered
            // directly above are not disposed by the container.
            _serviceProvider?.Dispose();
        }
    }
}
