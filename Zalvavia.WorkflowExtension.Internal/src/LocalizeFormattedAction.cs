using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'LocalizeFormatted'.
    /// </summary>
    public class LocalizeFormattedAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<LocalizeFormattedAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LocalizeFormattedAction"/> class.
        /// </summary>
        public LocalizeFormattedAction(IWorkflowEngine engine, ILogger<LocalizeFormattedAction> logger)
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
        public string Id => ActionIds.LocalizeFormatted.ToString();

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
        public string Name => "Localize, formatted";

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

            // Success is preset to "true"; the early returns hand that name to HandleError.
            if (!string.IsNullOrEmpty(successVarRaw))
            {
                _engine.SetVariable(successVarRaw, "true");
            }

            if (string.IsNullOrEmpty(i18n))
            {
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "No i18n code specified");
                return;
            }

            // A result variable is required, because the formatted text is stored in it.
            if (string.IsNullOrEmpty(resultsVarRaw.Trim()))
            {
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "No result variable specified");
                return;
            }

          
            // The first field is the key and the rest are arguments: "k|x|y" looks up "k" and
            // fills {0} with "x" and {1} with "y".
            var parameterArray = i18n.Split('|');
            var localizedFormatString = _engine.Localization.GetWithDefault(parameterArray[0], "??????");
            if (localizedFormatString.Equals("??????"))
            {
                // On a miss, the whole input, including the '|' parts, becomes the format string.
                localizedFormatString = i18n;
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "The i18n code was not found");
            }
            // Each {n} in the format needs a matching argument; with "k|x" only {0} can be filled,
            // and all arguments are strings.
            string formattedString;
            try
            {
                formattedString = string.Format(localizedFormatString, parameterArray.Skip(1).ToArray());
            }
            catch (FormatException ex)
            {
                formattedString = localizedFormatString;
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, ex.Message);
            }
            _engine.SetVariable(resultsVarRaw, formattedString);
        }

        #endregion



    }
}
