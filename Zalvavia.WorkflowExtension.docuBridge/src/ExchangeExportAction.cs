using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to exchange export data through the PIM Exchange API.
    /// </summary>
    public class ExchangeExportAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<ExchangeExportAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public ExchangeExportAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<ExchangeExportAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.ExchangeExport.ToString();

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
        public string Name => "Export";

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
            "folder_ids",
            "is_recursive_mode",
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
            string folderIds = parameters.GetParameterResolved("folder_ids", false, string.Empty);
            // An empty value is passed to BoolFromString here, while use_async_mode below defaults
            // to "false".
            bool isRecursiveMode = _engine.BoolFromString(parameters.GetParameterResolved("is_recursive_mode", false, ""));

            string saveDocuBridgeJobIdTo = parameters.GetParameterResolved("save_docubridge_jobid_to", false, string.Empty).Trim();

            bool useAsyncMode = _engine.BoolFromString(parameters.GetParameterResolved("use_async_mode", false, "false"));

            // A value that cannot be parsed falls back to 5000 ms. A missing value uses the "1000"
            // default. For example, "abc" gives 5000 and "" gives 5000.
            if (!int.TryParse(parameters.GetParameterResolved("job_query_millisecs", false, "1000"), out int jobQueryMilliseconds))
                jobQueryMilliseconds = 5000;

            // The polling interval has a 1000 ms floor, so "200" becomes 1000 and "0" or negative
            // values also become 1000.
            if (jobQueryMilliseconds < 1000) jobQueryMilliseconds = 1000;

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            // Success starts as False and is set to True only after the job has started and, in
            // sync mode, has finished.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true);

                // folder_ids is a comma-separated list, so "12,34" gives two entries. An empty
                // value gives an empty list rather than one empty entry. Entries are not trimmed.
                var folders = new List<string>();
                if (!string.IsNullOrEmpty(folderIds))
                    folders.AddRange(folderIds.Split(','));

                var jobId = docuBridge.ExchangeExport(poolName, packageName, folders, isRecursiveMode);

                // A null job ID means the export never started. Throwing here sends the run to the
                // catch block, so the job is not waited on and no ID is saved.
                if (jobId == null)
                    throw new Exception("i18n_txt_rpt_docubridge_cannot_start_exchange_job");

                // In async mode the action returns straight after starting the job. The workflow
                // can then use the saved job ID to follow it.
                if (!useAsyncMode)
                    WorkflowExtensionDocuBridge.WaitForJobCompletion(_engine, action, docuBridge, _logger, jobId, progressText, jobQueryMilliseconds);

                // The job ID is saved after the wait, so in sync mode it is only written once the
                // job has completed without an exception.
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
