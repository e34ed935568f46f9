/*
 * Builds a private dependency-injection container from the host's engine, lock provider and logger
 * factory, passing this assembly to AddWorkflowActions, then returns the actions resolved from it.
 * The container stays in a field so Dispose can release it.
 */
using System;
using System.Collections.Generic;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Modules
{
    public sealed class WorkflowExtensionModules : IWorkflowExtension, IDisposable
    {
        private ServiceProvider? _serviceProvider;

        public IEnumerable<IWorkflowExtensionAction> Initialize(
            IWorkflowEngine engine,
            ILockProvider lockProvider,
            ILoggerFactory loggerFactory)
        {
            var services = new ServiceCollection();

            // Registering the host instances as singletons lets action constructors receive the
            // engine and typed loggers.
            services
                .AddSingleton(engine)
                .AddSingleton(lockProvider)
                .AddSingleton(loggerFactory)
                .AddLogging()
                .AddWorkflowActions(typeof(WorkflowExtensionModules).Assembly);

            _serviceProvider = services.BuildServiceProvider();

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

        public void Dispose()
        {
            // The null check covers Dispose being called before Initialize has built the
            // container.
            _serviceProvider?.Dispose();
        }
    }
}
