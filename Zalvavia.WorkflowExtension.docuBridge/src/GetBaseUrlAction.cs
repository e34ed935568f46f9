using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to get the base URL of the foundation (PIM) instance.
    /// </summary>
    public class GetBaseUrlAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<GetBaseUrlAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public GetBaseUrlAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetBaseUrlAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.GetBaseUrl.ToString();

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
        public string Name => "Get base URL";

        /// <summary>
        /// License feature key, used to check whether the feature should be available.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// All parameters needed for this action.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "docubridge_use_new_connection",
            "report_error",
            "save_error_to",
            "progress_text",
            "save_success_to",
            "save_result_to"
        };

        /// <summary>
        /// Function called when executing this action.
        /// </summary>
        /// <param name="action">Current action object.</param>
        /// <param name="parameters">Current parameters object, with resolved parameters and variables.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // The shared defaults are still read even though this action does not list the
            // credential parameters. Their default values are used to obtain the connection.
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string basicAuthUsername, out string basicAuthPassword, out bool userModeConnection,
                out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo,
                out string progressText);

            string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            // Success starts as false, stored as a bool, and becomes true only after the URL has
            // been written.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, false);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // The final argument is false, the same as in the authentication header action.
                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, false);

                // The base address is stored as its string form, so the workflow receives text
                // rather than a URI object.
                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariable(saveResultTo, docuBridge.GetWebBaseUrl().ToString());

                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, true);
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_foundation_error_getting_web_base_url", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
