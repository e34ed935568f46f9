/*
 * Entry point of the extension. Initialize builds a dependency-injection container from the
 * engine, lock provider and logger factory that it is given, plus a backbone manager and the
 * actions registered from this assembly, then returns every IWorkflowExtensionAction that the
 * container resolves. The container is kept in _serviceProvider so that Dispose can release it.
 * The thread and cleanup hooks do nothing.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Internal
{
    public sealed class WorkflowExtensionInternal : IWorkflowExtension, IDisposable
    {
        /// <summary>
        /// Null until Initialize runs, so Dispose before that is a no-op.
        /// </summary>
        private ServiceProvider? _serviceProvider;

        public IEnumerable<IWorkflowExtensionAction> Initialize
        (
            IWorkflowEngine engine,
            ILockProvider lockProvider,
            ILoggerFactory loggerFactory
        )
        {
            var services = new ServiceCollection();
            // Passed to AddWorkflowActions, so the set of actions returned depends on what that
            // call registers for this assembly.
            var executingAssembly = typeof(WorkflowExtensionInternal).Assembly;

            //Initialize all services
            services.AddSingleton(engine);
            // Registered as existing instances, so disposing the provider does not dispose them.
            services.AddSingleton(lockProvider);
            services.AddSingleton(loggerFactory);
            // Created by the container, which therefore disposes it with the provider if it is
            // IDisposable.
            services.AddSingleton<IBackboneManager, BackboneManager>();
            services.AddWorkflowActions(executingAssembly);
            services.AddLogging();

            //Create Service Provider
            _serviceProvider = services.BuildServiceProvider();

            //Return list of available actions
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
            // Disposes the singletons that the container itself created; the engine, lock provider
            // and logger factory passed in are left alone.
            _serviceProvider?.Dispose();
        }
    }
}
