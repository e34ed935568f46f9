using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to exchange import data through the PIM Exchange API.
    /// </summary>
    public class ExchangeImportAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<ExchangeImportAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public ExchangeImportAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<ExchangeImportAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.ExchangeImport.ToString();

        /// <summary>
        /// Action category.
        /// </summary>
        public string Category => "docuBridge";

        /// <summary>
        /// Action subject.
        /// </summary>
        public string Subject => "Exchange";

        /// <summary>
        /// Action name.
        /// </summary>
        public string Name => "Import";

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
            "pool_name",
            "package_name",
            "save_docubridge_jobid_to",
            "use_async_mode",
            "job_query_millisecs"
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

            string poolName = parameters.GetParameterResolved("pool_name", false, string.Empty);
            string packageName = parameters.GetParameterResolved("package_name", false, string.Empty);

            string saveDocuBridgeJobIdTo = parameters.GetParameterResolved("save_docubridge_jobid_to", false, string.Empty).Trim();

            bool useAsyncMode = _engine.BoolFromString(parameters.GetParameterResolved("use_async_mode", false, "false"));

            // A value that cannot be parsed falls back to 5000 ms. A missing value uses the "1000"
            // default.
            if (!int.TryParse(parameters.GetParameterResolved("job_query_millisecs", false, "1000"), out int jobQueryMilliseconds))
                jobQueryMilliseconds = 5000;

            // The polling interval has a 1000 ms floor, so any smaller value, including zero or a
            // negative number, becomes 1000.
            if (jobQueryMilliseconds < 1000) jobQueryMilliseconds = 1000;

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true);

                // The import takes only a pool and a package. Unlike the export action, there are
                // no folders or recursion.
                var jobId = docuBridge.ExchangeImport(poolName, packageName);

                // A null job ID means the import never started. The exception skips both the wait
                // and saving the ID.
                if (jobId == null)
                    throw new Exception("i18n_txt_rpt_docubridge_cannot_start_exchange_job");

                // In sync mode this blocks until the job finishes, polling at the interval set
                // above. In async mode the action returns at once.
                if (!useAsyncMode)
                    WorkflowExtensionDocuBridge.WaitForJobCompletion(_engine, action, docuBridge, _logger, jobId, progressText, jobQueryMilliseconds);

                // The job ID is saved only after a successful wait, or straight away in async
                // mode.
                if (!string.IsNullOrEmpty(saveDocuBridgeJobIdTo))
                    _engine.SetVariable(saveDocuBridgeJobIdTo, jobId);

                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_in_exchange", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
