using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to delete an existing child item using the given item ID.
    /// </summary>
    public class DeleteAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<DeleteAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public DeleteAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<DeleteAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.Delete.ToString();

        /// <summary>
        /// Action category.
        /// </summary>
        public string Category => "docuBridge";

        /// <summary>
        /// Action subject.
        /// </summary>
        public string Subject => "Other";

        /// <summary>
        /// Action name.
        /// </summary>
        public string Name => "Delete Item";

        /// <summary>
        /// License feature key, used to check whether the feature should be available.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// All parameters needed for this action.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "docubridge_user",
            "docubridge_password",
            "report_error",
            "save_error_to",
            "save_errorcode_to",
            "save_success_to",
            "docubridge_user_mode_connection",
            "progress_text",
            "docubridge_use_new_connection",
            "foundation_url",
            "item_id",
            "save_document_count_to",
            "save_version_count_to",
            "save_object_count_to"
        };

        /// <summary>
        /// Function called when executing this action.
        /// </summary>
        /// <param name="action">Current action object.</param>
        /// <param name="parameters">Current parameters object, with resolved parameters and variables.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Reads the connection, error-reporting and progress settings that every action in
            // this extension shares, so they resolve the same way here as in the other actions.
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string basicAuthUsername, out string basicAuthPassword, out bool userModeConnection,
                out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo,
                out string progressText);

            string itemId = parameters.GetParameterResolved("item_id", false, string.Empty).Trim();

            string saveDocumentCountTo = parameters.GetParameterResolved("save_document_count_to", false, string.Empty).Trim();
            string saveVersionCountTo = parameters.GetParameterResolved("save_version_count_to", false, string.Empty).Trim();
            string saveObjectCountTo = parameters.GetParameterResolved("save_object_count_to", false, string.Empty).Trim();

            // Clears the error variables before anything runs, so a value left over from an
            // earlier action is never read as this run's error.
            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            // Success starts as False and only becomes True after every step below has completed;
            // any exception leaves it False.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // Delete returns the counts of what was removed. They are read by position: index
                // 0 is documents, 1 is versions and 2 is objects.
                var list = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true).Delete(itemId);

                // Each count is written only when its target variable is named; an empty name
                // skips that count.
                if (!string.IsNullOrEmpty(saveDocumentCountTo))
                    _engine.SetVariable(saveDocumentCountTo, list[0]);

                if (!string.IsNullOrEmpty(saveVersionCountTo))
                    _engine.SetVariable(saveVersionCountTo, list[1]);

                if (!string.IsNullOrEmpty(saveObjectCountTo))
                    _engine.SetVariable(saveObjectCountTo, list[2]);

                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                // Any failure, including from the connection or the delete call, is routed through
                // SetError, which decides from reportError whether the error is raised or only
                // stored.
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "Error deleting item", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
