using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.EU
{
    /// <summary>
    /// A workflow extension instance.
    /// </summary>
    public sealed class WorkflowExtensionEctdEu : IWorkflowExtension
    {
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes the extension and returns its actions.
        /// </summary>
        /// <param name="engine">A reference to the engine.</param>
        /// <param name="lockProvider">The engine's lock provider.</param>
        /// <param name="loggerFactory">The engine's logger factory.</param>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var serviceCollection = new ServiceCollection();
            // The engine, lock provider and logger factory are registered as singletons so that
            // actions can take them through their constructors.
            serviceCollection.AddSingleton(engine);
            serviceCollection.AddSingleton(lockProvider);
            serviceCollection.AddSingleton(loggerFactory);
            serviceCollection.AddLogging();
            // Every action class in this assembly is registered, and each is returned from
            // Initialize.
            serviceCollection.AddWorkflowActions(GetType().Assembly);

            // The provider is kept in a field so that Dispose can release the services it created.
            _serviceProvider = serviceCollection.BuildServiceProvider();

            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        /// <inheritdoc />
        public void Cleanup()
        {
        }

        /// <inheritdoc />
        public int GetMaxThreads()
        {
            // The engine reads this as the extension's thread limit; -1 is the value passed to it.
            return -1;
        }

        /// <inheritdoc />
        public void InitializeThread(object param)
        {
        }

        /// <inheritdoc />
        public void FinalizeThread(object param)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // This is null-safe because Dispose may run before Initialize.
            _serviceProvider?.Dispose();
        }
    }
}
