/*
 * Looks up the docuBridge documents related to an application name and stores their ids, joined
 * with '|', in a workflow variable. Execute resets the error and success variables and calls
 * GetRelatedApplications on a connection. An empty result counts as an error; otherwise the
 * success variable is set to True. Every exception, including the no-match one, goes to SetError.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetDvoForApplicationAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetDvoForApplicationAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetDvoForApplicationAction> _logger = logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            //docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "application", "save_document_id_to"
        };
        public string Id => ActionIds.GetDvoForApplication.ToString();
        public string Category => "docuBridge";
        public string Subject => "Search";
        public string Name => "Get Document Id for Application";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            // The application name is neither trimmed nor checked for empty; it reaches
            // GetRelatedApplications as given.
            var appName = parameters.GetParameterResolved("application", false, string.Empty);
            var saveDocId = parameters.GetParameterResolved("save_document_id_to", false, string.Empty).Trim();

            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                // ToArray enumerates the results once, so the length check and the loop see the
                // same set.
                var documents = _connectionManager.GetConnection(docuBridgeUser, docuBridgePassword, docuBridgeUserMode, docuBridgeUseNewConnection,foundationUrl).GetRelatedApplications(appName).ToArray();
                if (documents.Length==0)
                    throw new Exception("i18n_txt_rpt_docubridge_no_application_match");
                var documentIds = "";
                // Ids are joined in result order with '|' and no trailing separator. For example,
                // ids 12 and 34 give "12|34", and a single id gives "12".
                foreach (var document in documents)
                    documentIds += (string.IsNullOrEmpty(documentIds) ? "" : "|") + document.Id;
                // Uses plain SetVariable, not the indirection used for XML results. If
                // save_document_id_to is empty, the ids are discarded but success is still
                // reported.
                if (!string.IsNullOrEmpty(saveDocId))
                    _engine.SetVariable<string>(saveDocId, documentIds);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);

            }
            catch (Exception e)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_dvo", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
