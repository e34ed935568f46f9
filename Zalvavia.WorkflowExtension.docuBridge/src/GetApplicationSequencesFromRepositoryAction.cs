using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to get the XML of Application Sequences from the PIM Repository Service.
    /// </summary>
    public class GetApplicationSequencesFromRepositoryAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<GetApplicationSequencesFromRepositoryAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public GetApplicationSequencesFromRepositoryAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetApplicationSequencesFromRepositoryAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.GetApplicationSequencesFromRepository.ToString();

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
        public string Name => "Get Application Sequences from Repository Service";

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
            "application_folder_name",
            "save_result_to_var",
            "save_result_to_file"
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

            string applicationFolderName = parameters.GetParameterResolved("application_folder_name", false, string.Empty).Trim();

            string saveResultToVar = parameters.GetParameterResolved("save_result_to_var", false, string.Empty).Trim();
            string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // The destination folder is checked before connecting, so a bad path fails fast
                // without making a call to the repository.
                if (!string.IsNullOrEmpty(saveResultToFile) && !Directory.Exists(Path.GetDirectoryName(saveResultToFile)))
                    throw new Exception("Destination folder does not exist.");

                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var appSequences = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true).GetApplicationSequencesFromRepository(applicationFolderName);

                // The variable name is resolved with indirection, which means the parameter can
                // name a variable that itself holds the target variable name.
                if (!string.IsNullOrEmpty(saveResultToVar))
                    _engine.SetVariableWithIndirection(saveResultToVar, appSequences.OuterXml);

                // The file and the variable are independent outputs. Either one, both or neither
                // can be set.
                if (!string.IsNullOrEmpty(saveResultToFile))
                    appSequences.Save(saveResultToFile);

                // Success is set only after both outputs have been written, so a failure while
                // saving the file leaves it False.
                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "Error getting application sequences", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
