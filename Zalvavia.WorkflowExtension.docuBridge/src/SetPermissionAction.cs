/*
 * Assigns one numeric permission on a set of dvo objects for a list of numeric user ids through
 * `SetClassicUserPermission`. `Execute` checks its inputs in a fixed order before connecting: it
 * parses the user ids, requires dvo ids, requires user ids for the "user" or empty type, and
 * requires a numeric permission. For the "public" and "world" types, an empty id list becomes the
 * single id 0. Failures go to `SetError`, and the success variable becomes True only after the
 * permission call returns.
 */
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class SetPermissionAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        readonly IConnectionManager _connectionManager;
        private readonly ILogger<SetPermissionAction> _logger;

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
            ParameterNames.DvoIds,
            ParameterNames.UserIds,
            ParameterNames.Permission,
            ParameterNames.ClearExisting,
            ParameterNames.UserIdType
        };

        public SetPermissionAction(IWorkflowEngine engine, IConnectionManager connectionManager,
            ILogger<SetPermissionAction> logger)
        {
            _engine = engine;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        public string Id => ActionIds.SetPermission.ToString();
        public string Category => "docuBridge";
        public string Subject => "Other";
        public string Name => "Set Permission";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docubridgeUser,
                out var docubridgePassword, out var useDocubridgeUserOnExistingConnection, out var useNewConnection,
                out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo,
                out var progress_text);

            // All four inputs are trimmed as whole strings; the comma lists are split further
            // down.
            var dvoIds = parameters.GetParameterResolved(ParameterNames.DvoIds).Trim();
            var userIds = parameters.GetParameterResolved(ParameterNames.UserIds).Trim();
             var permission = parameters.GetParameterResolved(ParameterNames.Permission).Trim();
            var userIdType = parameters.GetParameterResolved(ParameterNames.UserIdType).Trim();
            var clearExisting = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ClearExisting, false, "false"));

            _engine.SetVariablesToEmptyString(new[] { saveErrorTo, saveErrorCodeTo });
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.FalseString);


            try
            {
                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progress_text);

                var userIdList = new List<int>();
                // Empty entries are dropped, so "5,,7" gives 5 and 7. `int.TryParse` accepts
                // leading and trailing spaces, so "5, 7" also parses.
                foreach (var userId in userIds.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(userId, out var intUserId))
                    {
                        userIdList.Add(intUserId);
                    }
                    else
                    {
                        // The message carries the first token that failed to parse; later tokens
                        // are not checked.
                        throw new Exception("i18n_txt_rpt_docubridge_error_userid_not_numeric " + userId);
                    }
                }


                // Checked after the user ids, so a non-numeric user id is reported before a
                // missing dvo id.
                if (string.IsNullOrEmpty(dvoIds))
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_dvoid");

                // An empty type counts as "user". Types other than user, public and world skip the
                // id requirement and are passed through as given.
                if (userIdType.Equals("user", StringComparison.InvariantCultureIgnoreCase) ||
                    string.IsNullOrEmpty(userIdType))
                {
                    if (userIdList.Count == 0)
                        throw new Exception("i18n_txt_rpt_docubridge_error_missing_userid");
                }

                // An empty or non-integer permission fails here, before any connection is opened.
                if (!int.TryParse(permission, out var permissionValue))
                    throw new Exception("i18n_txt_rpt_docubridge_error_permission_not_numeric");

                var conn = _connectionManager.GetConnection(docubridgeUser, docubridgePassword,
                    useDocubridgeUserOnExistingConnection, useNewConnection, foundationUrl, true);

                if (userIdType.Equals("public", StringComparison.InvariantCultureIgnoreCase) ||
                    userIdType.Equals("world", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: type "world" with no user ids sends the id array [0]. Ids that are
                    // supplied are kept unchanged.
                    if (userIdList.Count == 0)
                    {
                        userIdList.Add(0);
                    }
                }

                // The dvo ids are split the same way but not parsed; they are passed as strings.
                conn.SetClassicUserPermission(dvoIds.Split(',', StringSplitOptions.RemoveEmptyEntries),
                    userIdList.ToArray(), permissionValue, userIdType, clearExisting);

                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception ex)
            {
                // This action passes a literal English message where the other actions pass an
                // i18n key.
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "Error setting permission", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
