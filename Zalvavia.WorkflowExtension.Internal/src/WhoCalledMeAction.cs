/*
 * Workflow action that finds the parent of the current process and writes its id, name and
 * executable path into workflow variables named by three optional parameters. Execute resolves the
 * three variable names first, then asks the GetParent extension for the parent, and then sets only
 * those variables whose names are not empty. Errors from the parent lookup and from the variable
 * writes are logged and not rethrown, so the workflow carries on and some or all variables may
 * stay unset.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zalvavia.Workflow.Extension.Internal
{
    public class WhoCalledMeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<WhoCalledMeAction> _logger;

        /// <summary>
        /// The same three constants that Execute reads; a HashSet keeps each name once.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            ParameterNames.SaveProcessNameTo,
            ParameterNames.SaveProcessIdTo,
            ParameterNames.SaveProcessPathTo,
        };

        public WhoCalledMeAction(IWorkflowEngine engine, ILogger<WhoCalledMeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.WhoCalledMe.ToString();
        public string Category => MetaDataConstants.Category;
        public string Subject => MetaDataConstants.SubjectFlowControl;
        public string Name => "Get Caller Process";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // The string.Empty default makes an absent parameter yield an empty name, and the
            // matching variable is then skipped below.
            string saveIdToVar = parameters.GetParameterResolved(ParameterNames.SaveProcessIdTo, false, string.Empty);
            string saveNameToVar = parameters.GetParameterResolved(ParameterNames.SaveProcessNameTo, false, string.Empty);
            string savePathToVar = parameters.GetParameterResolved(ParameterNames.SaveProcessPathTo, false, string.Empty);

            Process? myParent = null;
            try
            {
                // GetParent is the extension in ProcessExtensions; any exception it throws is logged,
                // not rethrown, so the workflow carries on.
                myParent = Process.GetCurrentProcess().GetParent();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting process information");
            }

            // A separate try, so a failure on one property stops the remaining writes, while
            // variables set before it keep their values.
            try
            {
                // A failed or null parent lookup leaves every variable untouched.
                if (myParent != null)
                {
                    if (!string.IsNullOrEmpty(saveIdToVar))
                    {
                        _engine.SetVariable(saveIdToVar, myParent.Id.ToString());
                    }

                    if (!string.IsNullOrEmpty(saveNameToVar))
                    {
                        _engine.SetVariable(saveNameToVar, myParent.ProcessName);
                    }

                    if (!string.IsNullOrEmpty(savePathToVar))
                    {
                        // MainModule may be null, in which case null is passed as the value.
                        _engine.SetVariable(savePathToVar, myParent.MainModule?.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting process name, id or path");
            }
        }
    }
}
