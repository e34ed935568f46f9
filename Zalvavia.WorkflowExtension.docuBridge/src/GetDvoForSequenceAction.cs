/*
 * Looks up the docuBridge folders related to an application and sequence and stores their ids,
 * joined with '|', in a workflow variable. Execute follows the same order as
 * GetDvoForApplicationAction. It reads the shared parameters, resets the error and success
 * variables, sets progress text and calls GetRelatedSequences. It then fails on an empty result or
 * stores the ids and sets success to True.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetDvoForSequenceAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetDvoForSequenceAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetDvoForSequenceAction> _logger = logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            //docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "application", "sequence", "save_folder_id_to"
        };
        public string Id => ActionIds.GetDvoForSequence.ToString();
        public string Category => "docuBridge";
        public string Subject => "Search";
        public string Name => "Get Folder Id for Application Sequence";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            var appName = parameters.GetParameterResolved("application", false, string.Empty);
            // Neither application nor sequence is trimmed or checked for empty; both go to
            // GetRelatedSequences as given.
            var sequence = parameters.GetParameterResolved("sequence", false, string.Empty);
            var saveResultTo = parameters.GetParameterResolved("save_folder_id_to", false, string.Empty).Trim();

            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // ToArray enumerates the results once, so the length check and the join below see
                // the same folders.
                var folders = _connectionManager.GetConnection(docuBridgeUser, docuBridgePassword,
                    docuBridgeUserMode, docuBridgeUseNewConnection,foundationUrl).GetRelatedSequences(appName, sequence).ToArray();
                // No match is turned into an exception whose message is a localization key, so the
                // success variable stays False.
                if (folders.Length == 0)
                    throw new Exception("i18n_txt_rpt_docubridge_no_submission_match");
                var folderIds = "";
                // Ids are joined in result order with '|' and no trailing separator. For example,
                // folders 7 and 9 give "7|9".
                foreach (var folder in folders)
                    folderIds += (string.IsNullOrEmpty(folderIds) ? "" : "|") + folder.Id;
                // If save_folder_id_to is empty the joined ids are discarded, yet the action still
                // reports success.
                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariable<string>(saveResultTo, folderIds);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);

            }
            catch (Exception e)
            {
                // Uses the same error key as GetDvoForApplicationAction, so the two lookups cannot
                // be told apart by that key alone.
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_dvo", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
