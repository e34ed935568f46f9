using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'Localize'.
    /// </summary>
    public class LocalizeAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<LocalizeAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LocalizeAction"/> class.
        /// </summary>
        public LocalizeAction(IWorkflowEngine engine, ILogger<LocalizeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the parameters supported or authorized by the extension action.
        /// </summary>
        /// <returns>
        ///     An enumeration of parameter names.
        /// </returns>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "i18n",
            "save_result_to",
            "save_success_to",
            "save_errors_to",
            "report_errors",
        };

        #endregion

        #region IActionWithResult Members

        /// <summary>
        ///     Gets the identification of this extension action.
        /// </summary>
        /// <remarks>
        ///     This must be a unique identifier amongst all extension actions in the entire profiler installation.
        /// 
        ///     This is usually copied to the <see cref="AvailableExtensionAction.ActionId"/> field.
        /// </remarks>
        /// <returns>
        ///     The identification as a string.
        /// </returns>
        public string Id => ActionIds.Localize.ToString();

        /// <summary>
        ///     Gets the category for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The category as a string.
        /// </returns>
        public string Category => "Internal";

        /// <summary>
        ///     Gets the subject for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The subject as a string.
        /// </returns>
        public string Subject => "Reporting";

        /// <summary>
        ///     Gets the name for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The name as a string.
        /// </returns>
        public string Name => "Localize";

        public string LicenseKey => "General";

        /// <summary>
        ///     Executes the extension action.
        /// </summary>
        /// <param name="action">
        ///     The transient action to execute.
        /// </param>
        /// <param name="parameters">
        ///     The parameters configured for this execution of the action.
        /// </param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var i18n = parameters.GetParameterResolved("i18n");
            var resultsVarRaw = parameters.GetParameterResolved("save_result_to").Trim();
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            var errorVarRaw = parameters.GetParameterResolved("save_errors_to").Trim();
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));

            // Success is written as "true" first, so each early return below passes the same name
            // to HandleError.
            if (!string.IsNullOrEmpty(successVarRaw))
            {
                _engine.SetVariable(successVarRaw, "true");
            }

            // The code is not trimmed, so a code of only spaces passes this check and is looked up
            // as it stands.
            if (string.IsNullOrEmpty(i18n))
            {
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "No i18n code specified");
                return;
            }

            // Without a result variable there is nowhere to store the text, so the action stops
            // here.
            if (string.IsNullOrEmpty(resultsVarRaw.Trim()))
            {
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "No result variable specified");
                return;
            }

            // "??????" marks a missing key; a translation whose text is exactly that string would
            // also be treated as missing.
            var localizedString = _engine.Localization.GetWithDefault(i18n, "??????");
            if (localizedString.Equals("??????"))
            {
                // On a miss, the raw code is stored in place of a translation, and the error is
                // still handled.
                localizedString = i18n;
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "The i18n code was not found");
            }
            // This runs on both paths, so the result variable always receives either the
            // translation or the code itself.
            _engine.SetVariable(resultsVarRaw, localizedString);
        }

        #endregion



    }
}
