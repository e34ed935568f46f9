using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    /// <summary>
    /// Extension action to get the property value from the PIM Property Exchange API by item ID.
    /// </summary>
    public class GetAttributeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<GetAttributeAction> _logger;

        /// <summary>
        /// Create an instance of this action.
        /// Do not use this constructor directly. The WorkflowExtensionDocuBridge builds the actions using dependency injection.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public GetAttributeAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetAttributeAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        /// <summary>
        /// Action ID.
        /// Important: This ID must be unique across all actions in all extensions.
        /// </summary>
        public string Id => ActionIds.GetAttribute.ToString();

        /// <summary>
        /// Action category.
        /// </summary>
        public string Category => "docuBridge";

        /// <summary>
        /// Action subject.
        /// </summary>
        public string Subject => "Attributes";

        /// <summary>
        /// Action name.
        /// </summary>
        public string Name => "Get Attribute";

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
            "attribute_key",
            "dvo_id",
            "save_value_to",
            "concat_string",
            "resolve_dictionary_keys",
            "resolve_with_dictionary"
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

            string attributeKey = parameters.GetParameterResolved("attribute_key", false, string.Empty);

            string saveValueTo = parameters.GetParameterResolved("save_value_to", false, string.Empty).Trim();

            string dvoId = parameters.GetParameterResolved("dvo_id", false, string.Empty);

            string concatString = parameters.GetParameterResolved("concat_string", false, string.Empty);
            bool resolveDictionaryKeys = _engine.BoolFromString(parameters.GetParameterResolved("resolve_dictionary_keys", false, "false"));

            string resolveWithDictionary = parameters.GetParameterResolved("resolve_with_dictionary", false, string.Empty);

            _engine.SetVariablesToEmptyString(new string[] { saveErrorTo, saveErrorCodeTo });

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.FalseString);

            // An empty concat_string defaults to "|". This separator is used when the attribute
            // has more than one value.
            if (string.IsNullOrEmpty(concatString))
                concatString = "|";

            try
            {
                // A missing attribute key is raised inside the try block so that it is reported
                // through SetError, the same way as any other failure.
                if (string.IsNullOrEmpty(attributeKey))
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_attribute_key");

                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(basicAuthUsername, basicAuthPassword, userModeConnection,
                    useNewConnection, foundationUrl, true);

                // The lookup goes through the shared GetAttribute helper. The dictionary options
                // control whether returned keys are resolved, and against which dictionary.
                var propertyValue = WorkflowExtensionDocuBridge.GetAttribute(docuBridge, dvoId, attributeKey, concatString, resolveDictionaryKeys, resolveWithDictionary);

                // The value is fetched even when no target variable is named. In that case it is
                // simply discarded.
                if (!string.IsNullOrEmpty(saveValueTo))
                    _engine.SetVariable(saveValueTo, propertyValue);

                if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_attribute", reportError,
                    saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
