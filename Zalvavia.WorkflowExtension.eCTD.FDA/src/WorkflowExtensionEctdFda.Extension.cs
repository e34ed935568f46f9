using System;
using System.Collections.Generic;
using System.Reflection;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    /// <summary>
    /// Extension der FDA-Funktionalität für den Workflow Motor.
    /// </summary>
    public sealed partial class WorkflowExtensionEctdFda : IWorkflowExtension, IDisposable
    {
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Wird beim Start des Extensionframeworks aufgerufen, um die Extension zu initialisieren und die Workflow-Aktionen an den Motor zu übergeben.
        /// </summary>
        /// <param name="engine">Schnittstelle zum Workflowmotor</param>
        /// <param name="lockProvider">Schnittstelle zum Framework, um knotenübergreifende Locks setzen zu können</param>
        /// <param name="loggerFactory">Vom Framework gelieferter LoggerFactory zur Protokollierung in die Extension</param>
        /// <returns>Enumerable mit allen Workflow-Aktionen, welche von der Extension im Motor zur Verfügung gestellt werden sollen</returns>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var serviceCollection = new ServiceCollection();

            // The combined sequence-folder map held by the engine is emptied on every
            // initialization, so folders collected before a restart do not carry over; a null
            // result means the variable is not set and nothing is cleared.
            IDictionary<string, string> dir = engine.GetVariable("r_app_sequence_folders_combined", (SortedDictionary<string, string>)null);
            if (dir != null)
                dir.Clear();

            // The engine, lock provider and logger factory are registered as the instances handed
            // in, so every workflow action resolves the same objects the framework owns.
            serviceCollection.AddSingleton(engine);
            serviceCollection.AddSingleton(lockProvider);
            serviceCollection.AddSingleton<IBackboneManager, BackboneManager>();
            serviceCollection.AddSingleton(loggerFactory);
            serviceCollection.AddLogging();

            // Erstelle für jede in dieser Assembly (statisch) definierte Klasse, deren Typ von IWorkflowActionTask erbt, eine Instanz und registriere diese als Singleton im ServiceProvider.
            serviceCollection.AddWorkflowActions(Assembly.GetExecutingAssembly());

            // The provider is kept in a field so Dispose can release the singletons it created;
            // Initialize is expected to run once, since a second call would replace the field
            // without disposing the earlier provider.
            _serviceProvider = serviceCollection.BuildServiceProvider();

            // Returniere alle im ServiceProvider erstellten Klasseninstanzen, welche IWorkflowExtensionAction implementieren
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        public void Cleanup()
        {
            // NOP
        }

        /// <summary>
        /// wird bei ExtensionLoadData benötigt, ansonsten wird eine null-pointer-exception geworfen
        /// </summary>
        public int GetMaxThreads()
        {
            // Returning -1 is what the framework receives as the thread limit; per the summary,
            // ExtensionLoadData needs this method to be present.
            return -1;
        }

        public void InitializeThread(object param)
        {
            // NOP
        }

        public void FinalizeThread(object param)
        {
            // NOP
        }

        public void Dispose()
        {
            // Null-conditional because Dispose may run before Initialize has built the provider.
            _serviceProvider?.Dispose();
        }
    }
}
