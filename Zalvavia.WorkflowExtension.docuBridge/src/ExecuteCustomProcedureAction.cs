using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to execute a custom procedure passing one or more item IDs as a parameter.
    /// </summary>
    public class ExecuteCustomProcedureAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<ExecuteCustomProcedureAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public ExecuteCustomProcedureAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<ExecuteCustomProcedureAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.ExecuteCustomProcedure.ToString();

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
        public string Name => "Execute Custom Procedure";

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
            "dvo_ids",
            "custom_procedure"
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

            string dvoIds = parameters.GetParameterResolved("dvo_ids", false, string.Empty);
            string customProcedure = parameters.GetParameterResolved("custom_procedure", false, string.Empty);

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            // Splitting a string with no commas gives a single entry, so an empty dvo_ids is
            // passed on as one empty ID. Entries are not trimmed.
            var dvoIdList = dvoIds.Split(',');

            // Every parameter that is not common and not one of this action's own parameters is
            // forwarded to the procedure as a named argument.
            var namedParametersDictionary = new Dictionary<string, object>();
            foreach (var key in parameters.Names)
            {
                // Shared connection and error settings, along with the IDs and the procedure name,
                // are excluded so that they are not sent as procedure arguments.
                if (ParameterNames.CommonParameters.Contains(key) || key.Equals("dvo_ids") || key.Equals("custom_procedure"))
                    continue;

                var value = parameters.GetParameterResolved(key, false, string.Empty);

                // A named_param_* value has the form "name=value", and it is split only at the
                // first '='. For example, "a=b=c" gives the key "a" and the value "b=c". A value
                // with no '=' is ignored.
                if (key.StartsWith("named_param_"))
                {
                    if (value.Contains('='))
                    {
                        var splittedParam = value.Split('=', 2);
                        namedParametersDictionary.Add(splittedParam[0], splittedParam[1]);
                    }
                }
                else
                {
                    // Any other parameter is forwarded under its own parameter name together with
                    // its resolved value.
                    namedParametersDictionary.Add(key, value);
                }
            }

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true);

                // Success is set to True only when the procedure reports true. A false result
                // leaves success False but does not record an error.
                if (docuBridge.ExecuteProcedure(dvoIdList, customProcedure, namedParametersDictionary))
                {
                    if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_executing_custom_proc", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
