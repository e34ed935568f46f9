/*
 * Asks docuBridge to update the attributes of one object given by its id and records the outcome.
 * `Execute` resets the error and success variables, rejects an empty id, sets the progress text,
 * connects and calls `UpdateAttributes`. Unlike the other actions, the success variable receives
 * the text of the call's return value rather than a fixed "True".
 */
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class UpdateAttributesAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        readonly IConnectionManager _connectionManager;
        private readonly ILogger<UpdateAttributesAction> _logger;

        /// <summary>
        /// Besides the ten common keys, this action reads only the object id.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            ParameterNames.DocubridgeUser,
            ParameterNames.DocubridgePassword,
            ParameterNames.ReportError,
            ParameterNames.SaveErrorTo,
            ParameterNames.SaveErrorcodeTo,
            ParameterNames.SaveSuccessTo,
            ParameterNames.DocubridgeUserModeConnection,
            ParameterNames.ProgressText,
            ParameterNames.DocubridgeUseNewConnection,
            ParameterNames.FoundationUrl,
            ParameterNames.ObjectId
        };

        /// <summary>
        /// Updates the attributes of the specified object
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connectionManager"></param>
        /// <param name="logger"></param>
        public UpdateAttributesAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<UpdateAttributesAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        public string Id => ActionIds.UpdateAttributes.ToString();
        public string Category => "docuBridge";
        public string Subject => "CMS";
        public string Name => "Update Attributes";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docubridgeUser,
                out var docubridgePassword, out var useDocubridgeUserOnExistingConnection, out var useNewConnection,
                out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo,
                out var progress_text);

            // Trimming means an id made only of whitespace is treated as missing by the check
            // below.
            var objectId = parameters.GetParameterResolved(ParameterNames.ObjectId).Trim();

            _engine.SetVariablesToEmptyString(new[] { saveErrorTo, saveErrorCodeTo });
            // Set to False first, so a failure anywhere in the try block leaves it False.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.FalseString);


            try
            {
                if (string.IsNullOrEmpty(objectId))
                    throw new Exception("Missing object id");

                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progress_text);

                var conn = _connectionManager.GetConnection(docubridgeUser, docubridgePassword,
                    useDocubridgeUserOnExistingConnection, useNewConnection, foundationUrl, true);
                // The returned value is converted with `ToString` into the success variable, so
                // its text depends on the type the connection returns.
                var src = conn.UpdateAttributes(objectId);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, src.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions from the id check, the connection and the update call all end here,
                // with a literal message.
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "Error updating attributes", reportError, saveErrorTo,
                    saveErrorCodeTo);
            }
        }
    }
}
