/*
 * Sets up the extension for the workflow engine. Initialize builds a private dependency-injection
 * container holding the engine, lock provider and logger factory, registers the workflow actions
 * found in this assembly, and returns them resolved from that container. The container is kept in
 * a field so that Dispose can release it.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public sealed class WorkflowExtensionEctdStudyData : IWorkflowExtension, IDisposable
    {
        private ServiceProvider _serviceProvider;

        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider,
            ILoggerFactory loggerFactory)
        {
            var services = new ServiceCollection();
            services.AddSingleton(engine);
            services.AddSingleton(lockProvider);
            services.AddSingleton(loggerFactory);
            // AddLogging only adds logger services that are not already registered, so the
            // loggerFactory added above stays the ILoggerFactory; it also supplies the ILogger<T>
            // that actions such as XptConvertAction take.
            services.AddLogging();
            services.AddWorkflowActions(typeof(WorkflowExtensionEctdStudyData).Assembly);
            _serviceProvider = services.BuildServiceProvider();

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
            // The null check covers disposal before Initialize has run.
            _serviceProvider?.Dispose();
        }
    }
}
