/*
 * Downloads the content of one docuBridge object to a local file as a workflow step. Execute reads
 * the shared connection and error-reporting parameters through
 * WorkflowExtensionDocuBridge.GetDefaultParameters. It resets the error variables and sets the
 * success variable to False, then checks its own inputs. Only after that does it get a connection
 * from the connection manager and call GetContent. Every exception, including the validation ones,
 * goes to WorkflowExtensionDocuBridge.SetError, so the success variable becomes True only when
 * GetContent returns.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetContentAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetContentAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetContentAction> _logger = logger;

        /// <summary>
        /// The first ten names are the connection and error parameters that every action in this
        /// extension declares; the last three are read only by Execute below.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            //docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "object_id", "save_content_to", "auto_file_type",
        };
        public string Id => ActionIds.GetContent.ToString();
        public string Category => "docuBridge";
        public string Subject => "Other";
        public string Name => "Get Content";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            var objectId = parameters.GetParameterResolved("object_id", false, string.Empty).Trim();
            var saveTo = parameters.GetParameterResolved("save_content_to", false, string.Empty).Trim();
            // An absent auto_file_type defaults to the string "false", so GetContent receives
            // false unless the workflow asks otherwise.
            var autoFileType = _engine.BoolFromString(parameters.GetParameterResolved("auto_file_type", false, "false"));

            // This runs before the try block, so a failed run leaves only this run's error in
            // these variables and the success flag at False, not values from an earlier action.
            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            try
            {
                if (string.IsNullOrEmpty(objectId))
                    throw new Exception("Missing object id");
                if (string.IsNullOrEmpty(saveTo))
                    throw new Exception("Missing destination path");
                // Only the parent folder is checked. Path.GetDirectoryName returns an empty string
                // for a bare name such as "out.pdf", and Directory.Exists("") is false, so
                // save_content_to must include a folder.
                if (!Directory.Exists(Path.GetDirectoryName(saveTo)))
                    throw new Exception("Destination folder does not exist.");

                // The progress text is set only after validation passes, so bad input fails
                // without a progress update.
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(docuBridgeUser, docuBridgePassword, docuBridgeUserMode, docuBridgeUseNewConnection, foundationUrl);
                docuBridge.GetContent(objectId, saveTo, autoFileType);

                // This is reached only if GetContent did not throw.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "Error getting content", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
