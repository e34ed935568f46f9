using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.Proofreader
{
    /// <summary>
    /// Workflow Extension Entry Point
    /// </summary>
    /// <remarks>
    /// eCTD Proofreader (MD5 Hash Correction)
    /// </remarks>
    public sealed class WorkflowExtensionEctdProofreader : IWorkflowExtension, IDisposable
    {
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes extension's actions pool
        /// </summary>
        /// <param name="engine">Engine holding the current script running flow</param>
        /// <param name="lockProvider">An instance of locker</param>
        /// <param name="loggerFactory">An instance of logger factory</param>
        /// <returns>An <see cref="IEnumerable{IWorkflowExtensionAction}"/></returns>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            // Each Initialize builds a new container. The engine, lock provider and logger factory
            // are registered as given, and the actions are discovered from this assembly.
            var sc = new ServiceCollection();
            sc.AddSingleton(engine)
              .AddSingleton(lockProvider)
              .AddSingleton(loggerFactory)
              .AddSingleton<IBackboneManager, BackboneManager>()
              .AddLogging()
              .AddWorkflowActions(typeof(WorkflowExtensionEctdProofreader).Assembly);

            // The provider is kept so that Dispose can release the singletons and actions it
            // created.
            _serviceProvider = sc.BuildServiceProvider();
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public void Cleanup()
        {
        }

        /// <summary>
        /// Tells a client process how many simultaneous threads this extension supports
        /// </summary>
        /// <returns>A value representing how many threads this extensions indefinitely supports</returns>
        /// <remarks>-1: Unlimited</remarks>
        public int GetMaxThreads()
        {
            // -1 means no thread limit. The action holds no per-call state in fields, but
            // concurrent runs on the same index file would overwrite each other's saves.
            return -1;
        }

        /// <summary>
        /// Instantiate any object that needs to belong to the current thread
        /// </summary>
        /// <param name="param">Unused</param>
        public void InitializeThread(object param)
        {
        }

        /// <summary>
        /// Finalizes every still open object (n/a)
        /// </summary>
        /// <param name="param">Unused</param>
        public void FinalizeThread(object param)
        {
        }

        /// <summary>
        /// Releases actions instances and memory used by them
        /// </summary>
        public void Dispose()
        {
            _serviceProvider?.Dispose();
        }
    }
}
