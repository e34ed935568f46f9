using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to get the authentiation header of a session started in User Mode in a workflow instance.
    /// </summary>
    public class GetAuthHeaderAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<GetAuthHeaderAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public GetAuthHeaderAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetAuthHeaderAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.GetAuthHeader.ToString();

        /// <summary>
        /// Action category.
        /// </summary>
        public string Category => "Foundation";

        /// <summary>
        /// Action subject.
        /// </summary>
        public string Subject => "System";

        /// <summary>
        /// Action name.
        /// </summary>
        public string Name => "Get Authentication Header";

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
            "save_result_to"
        };

        /// <summary>
        /// Function called when executing this action.
        /// </summary>
        /// <param name="action">Current action object.</param>
        /// <param name="parameters">Current parameters object, with resolved parameters and variables.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string basicAuthUsername, out string basicAuthPassword, out bool userModeConnection,
                out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo,
                out string progressText);

            string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // The final argument is false here, whereas the item and exchange actions pass
                // true.
                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, false);

                // The header belongs to the session that the connection manager returns for these
                // connection settings.
                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariable(saveResultTo, docuBridge.GetAuthHeader());

                // Success is stored as a bool here, while the item actions store bool.TrueString.
                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, true);
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_foundation_error_getting_auth_header", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
