using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'GetXmlReport'.
    /// </summary>
    public class GetXmlReportAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetXmlReportAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetXmlReportAction"/> class.
        /// </summary>
        public GetXmlReportAction(IWorkflowEngine engine, ILogger<GetXmlReportAction> logger)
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
            "report_name",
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
        public string Id => ActionIds.GetXmlReport.ToString();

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
        public string Name => "Get XML report";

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
            // The report name is passed untrimmed to GetXmlReport, exactly as it was resolved.
            var reportNameRaw = parameters.GetParameterResolved("report_name");
            var resultsVarRaw = parameters.GetParameterResolved("save_to_variable").Trim();
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            // If report_error is absent, the default "false" keeps errors out of the report and
            // stores them only in the variables.
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var errorVarRaw = parameters.GetParameterResolved("save_error_to").Trim();

            // The listener lookup, the report fetch and the variable writes all share this catch,
            // so any of them produces the same localized error.
            try
            {
                // The XML is returned by the running job's listener; when that job cannot be
                // reached, the call throws and the handler below runs.
                var result = _engine.GetEngineListener(jobIdRaw).GetXmlReport(reportNameRaw);
                if (!string.IsNullOrEmpty(resultsVarRaw))
                {
                    // The XML is stored through indirection, like the results in GetResultsAction.
                    _engine.SetVariableWithIndirection(resultsVarRaw, result);
                }
                // The success flag is set only after the report has been fetched and stored, so
                // "true" means both steps finished.
                if (!string.IsNullOrEmpty(successVarRaw))
                {
                    _engine.SetVariable(successVarRaw, "true");
                }
            }
            catch (Exception ex)
            {
                // This uses the same i18n key and default text as the other listener-based
                // actions, so translations are shared.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), ex);
            }
        }

        #endregion



    }
}
