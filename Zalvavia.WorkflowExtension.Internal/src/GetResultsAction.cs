using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'GetResults'.
    /// </summary>
    public class GetResultsAction : IWorkflowExtensionAction
    {
        #region Enums

       #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetResultsAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetResultsAction"/> class.
        /// </summary>
        public GetResultsAction(IWorkflowEngine engine, ILogger<GetResultsAction> logger)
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
        public string Id => ActionIds.GetResults.ToString();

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
        public string Subject => "Job Control";

        /// <summary>
        ///     Gets the name for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The name as a string.
        /// </returns>
        public string Name => "Get results";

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
            // The job id is passed untrimmed, unlike the variable names below, so any surrounding
            // spaces reach GetEngineListener as they are.
            var jobIdRaw = parameters.GetParameterResolved("job_id");
            var resultsVarRaw = parameters.GetParameterResolved("save_to_variable").Trim();
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            // If report_error is missing, it is read as "false", so errors are recorded only in
            // the variables unless it is switched on.
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var errorVarRaw = parameters.GetParameterResolved("save_error_to").Trim();

            // Every failure in this block is handled in the catch below: a missing listener, a
            // failing GetResults call or a failing variable write.
            try
            {
                // The results come from the running job's listener, so this action works only
                // while that job can be reached.
                var result = _engine.GetEngineListener(jobIdRaw).GetResults();
                if (!string.IsNullOrEmpty(resultsVarRaw))
                {
                    // The name goes through SetVariableWithIndirection, so the value may be stored
                    // in a variable whose name is held by the named variable.
                    _engine.SetVariableWithIndirection(resultsVarRaw, result);
                }
                // The success flag is written only after the results are stored, so an exception
                // leaves it unwritten here and HandleError receives its name.
                if (!string.IsNullOrEmpty(successVarRaw))
                {
                    _engine.SetVariable(successVarRaw, "true");
                }
            }
            catch (Exception ex)
            {
                // The error text is looked up by its i18n key, with the English default used when
                // the key has no translation.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), ex);
            }
        }

        #endregion



    }
}
