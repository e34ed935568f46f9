/*
 * Plugs the Office document actions into the workflow engine. Initialize builds a
 * dependency-injection container that holds the engine's services plus one shared Excel manager
 * and one shared Word manager, and returns the actions resolved from it. Cleanup later walks both
 * managers to close the documents they hold and then empties them, and Dispose tears the container
 * down. Initialize must run first, because the other two rely on the container it builds.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.SystemExtensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using OfficeOpenXml;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public sealed class WorkflowExtensionOfficeDocuments : IWorkflowExtension
    {
        #region Consts

        public const string ModeAppend = "append";
        public const string ModeInsert = "insert";
        public const string ModeReplace = "replace";

        public const string BorderTop = "top";
        public const string BorderRight = "right";
        public const string BorderBottom = "bottom";
        public const string BorderLeft = "left";
        public const string BorderDiagonal = "diagonal";

        #endregion

        #region Fields

        /// <summary>
        /// Null until Initialize runs. Cleanup dereferences it with the null-forgiving operator and
        /// throws NullReferenceException if it is called first, while Dispose tolerates null.
        /// </summary>
        private ServiceProvider? _serviceProvider;

        #endregion Fields

        #region Public Methods

        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var collection = new ServiceCollection();
            _ = collection.AddSingleton(engine);
            _ = collection.AddSingleton(lockProvider);
            _ = collection.AddSingleton(loggerFactory);

            // Registered as singletons, so every action resolved from this container receives the
            // same manager instances and shares their open documents.
            _ = collection.AddSingleton<IDocumentManager, DocumentManager>();
            _ = collection.AddSingleton<IWordManager, WordManager>();

            _ = collection.AddLogging();

            _ = collection.AddWorkflowActions(typeof(WorkflowExtensionOfficeDocuments).Assembly);

            _serviceProvider = collection.BuildServiceProvider();

            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        public void Cleanup()
        {
            var engine = _serviceProvider!.GetRequiredService<IWorkflowEngine>();
            var logger = _serviceProvider.GetRequiredService<ILogger<WorkflowExtensionOfficeDocuments>>();
            var docManager = _serviceProvider.GetRequiredService<IDocumentManager>();
            var wordManager = _serviceProvider.GetRequiredService<IWordManager>();

            logger.LogInformation("WorkflowExtension_Excel: AutomaticCleanup");

            try
            {
                // Remove is called with its default dispose argument of true; a failure on one
                // file is reported to the engine and the loop moves on to the next.
                foreach (var filePath in docManager.GetAllExcelDocumentPaths())
                {
                    try
                    {
                        _ = docManager.Remove(filePath);
                        logger.LogInformation("WorkflowExtension_Excel: AutomaticCleanup - {filePath}", filePath);
                    }
                    catch (Exception caught)
                    {
                        engine.HandleError(caused: caught, message: "Unable to close the document \"" + filePath + "\"");
                    }
                }

                // Clear runs after the loop, even when some removals failed. An exception from the
                // listing or from Clear itself is only logged, and Word cleanup still runs.
                docManager.Clear();
            }
            catch (Exception caught)
            {
                logger.LogInformation(caught, "WorkflowExtension_Excel: AutomaticCleanup error clearing cache");
            }

            logger.LogInformation("WorkflowExtension_Word: AutomaticCleanup");

            try
            {
                foreach (var (filePath, document) in wordManager.GetAllWordDocuments())
                {
                    try
                    {
                        // Word documents are disposed directly from the listed dictionary rather
                        // than through CloseDocument, and the manager is emptied afterwards with
                        // Clear.
                        document.Dispose();
                        logger.LogInformation("WorkflowExtension_Word: AutomaticCleanup - {filePath}", filePath);
                    }
                    catch (Exception caught)
                    {
                        engine.HandleError(caused: caught, message: "Unable to close the document \"" + filePath + "\"");
                    }
                }

                wordManager.Clear();
            }
            catch (Exception caught)
            {
                logger.LogInformation(caught, "WorkflowExtension_Word: AutomaticCleanup error clearing cache");
            }
        }

        public int GetMaxThreads() => -1;

        public void InitializeThread(object param)
        {
        }

        public void FinalizeThread(object param)
        {
        }

        /// <summary>
        /// Disposing the provider disposes the singletons it constructed, such as the two managers
        /// if they implement IDisposable. It does not dispose the engine, lock provider and logger
        /// factory, which were registered as existing instances.
        /// </summary>
        public void Dispose() => _serviceProvider?.Dispose();

        #endregion Public Methods
    }
}
