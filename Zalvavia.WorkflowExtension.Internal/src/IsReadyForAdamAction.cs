using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'IsReadyForAdam'.
    /// </summary>
    public class IsReadyForAdamAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<IsReadyForAdamAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="IsReadyForAdamAction"/> class.
        /// </summary>
        public IsReadyForAdamAction(IWorkflowEngine engine, ILogger<IsReadyForAdamAction> logger)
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
            "job_id",
            "save_to_variable",
            "save_success_to",
            "report_error",
            "save_error_to",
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
        public string Id => ActionIds.IsReadyForAdam.ToString();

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
        public string Subject => "Workflow Engine";

        /// <summary>
        ///     Gets the name for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The name as a string.
        /// </returns>
        public string Name => "Is ready for Adam";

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
            var jobIdRaw = parameters.GetParameterResolved("job_id");
            var resultsVarRaw = parameters.GetParameterResolved("save_to_variable").Trim();
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var errorVarRaw = parameters.GetParameterResolved("save_error_to").Trim();

            try
            {
                // The readiness result is requested from the listener of the given job.
                var result = _engine.GetEngineListener(jobIdRaw).IsReadyForAdam();
                if (!string.IsNullOrEmpty(resultsVarRaw))
                {
                    // This uses plain SetVariable, not SetVariableWithIndirection as the
                    // GetResults and GetXmlReport actions do, so the name is used directly as the
                    // target variable.
                    _engine.SetVariable(resultsVarRaw, result);
                }
                // Success is written only after the result is stored; on an exception it is left
                // to HandleError.
                if (!string.IsNullOrEmpty(successVarRaw))
                {
                    _engine.SetVariable(successVarRaw, "true");
                }
            }
            catch (Exception ex)
            {
                // A failed lookup or call is reported with the shared "Accessing remote Workflow
                // Engine failed." text plus the exception.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), ex);
            }
        }

        #endregion



    }
}
