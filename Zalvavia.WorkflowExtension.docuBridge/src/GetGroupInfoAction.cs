/*
 * Fetches information for one named group over the docuBridge connection and stores the returned
 * string in a workflow variable. Execute follows the same order as the other actions here: shared
 * parameters, reset of the error and success variables, validation, progress text, then the
 * GetGroup call. Any exception goes to SetError.
 */
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetGroupInfoAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetGroupInfoAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetGroupInfoAction> _logger = logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            //docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "save_result_to", "group_name"
        };
        public string Id => ActionIds.GetGroupInfo.ToString();
        /// <summary>
        /// Filed under Foundation and User Management rather than docuBridge, though it takes the
        /// same connection parameters.
        /// </summary>
        public string Category => "Foundation";
        public string Subject => "User Management";
        public string Name => "Get group info";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            // group_name is not trimmed, so a name of only spaces passes the empty check below.
            var groupName = parameters.GetParameterResolved("group_name", false, string.Empty);

            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            try
            {
                // Checked before the progress text is set, so a missing name fails without a
                // progress update.
                if (string.IsNullOrEmpty(groupName))
                    throw new Exception("Missing group name");
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);
                // The string GetGroup returns is passed on unchanged; nothing here parses it.
                var restRet = _connectionManager.GetConnection(docuBridgeUser, docuBridgePassword, docuBridgeUserMode, docuBridgeUseNewConnection, foundationUrl).GetGroup(groupName);

                // Written through SetVariableWithIndirection, as the XML results of the other
                // actions are. An empty save_result_to discards the result while still reporting
                // success.
                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariableWithIndirection<string>(saveResultTo, restRet);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "Error getting Group info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
