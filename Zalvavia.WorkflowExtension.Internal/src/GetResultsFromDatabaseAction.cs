using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'GetResultsFromDatabase'.
    /// </summary>
    public class GetResultsFromDatabaseAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetResultsFromDatabaseAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetResultsFromDatabaseAction"/> class.
        /// </summary>
        public GetResultsFromDatabaseAction(IWorkflowEngine engine, ILogger<GetResultsFromDatabaseAction> logger)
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
            "application_name",
            "application_sequence",
            "activity_name",
            "activity_path",
            "save_results_to_var",
            "save_results_to_file",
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
        public string Id => ActionIds.GetResultsFromDatabase.ToString();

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
        public string Name => "Get Results from Database";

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
            var applicationRaw = parameters.GetParameterResolved("application_name");
            var applicationSequenceRaw = parameters.GetParameterResolved("application_sequence");
            var activityNameRaw = parameters.GetParameterResolved("activity_name");
            var activityPathRaw = parameters.GetParameterResolved("activity_path");
            var resultsFileRaw = parameters.GetParameterResolved("save_results_to_file").Trim();
            var resultsVarRaw = parameters.GetParameterResolved("save_results_to_var").Trim();
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            var errorVarRaw = parameters.GetParameterResolved("save_errors_to").Trim();
            // Unlike the other variable names, the two input names below are read untrimmed; their
            // trimmed forms are used only in the checks.
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));

            // Success is written as "true" before any check, so each later error path passes the
            // same variable name to HandleError to record the failure.
            if (!string.IsNullOrEmpty(successVarRaw))
            {
                _engine.SetVariable(successVarRaw, "true");
            }

            // Neither a job id nor an application was specified.
            if (string.IsNullOrEmpty(jobIdRaw.Trim()) && string.IsNullOrEmpty(applicationRaw.Trim()))
            {
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app_or_jobid", "Job Id, or application must be specified."));
                return;
            }

            // When both are given, the job id takes precedence; this is only logged and does not
            // count as an error.
            if (!string.IsNullOrEmpty(jobIdRaw.Trim()) && !string.IsNullOrEmpty(applicationRaw.Trim()))
            {
                _logger.LogInformation("Get report form database: Both JobId and application have been specified. JobId will be used.");
            }

            try
            {
                // All five values go to the service as they are; which of them matter depends on
                // whether a job id was supplied.
                var result = _engine.GetJobManagementServicesClient().GetResultFromDatabase(jobIdRaw, applicationRaw, applicationSequenceRaw, activityNameRaw, activityPathRaw);

                if (!string.IsNullOrEmpty(resultsVarRaw))
                {
                    _engine.SetVariableWithIndirection(resultsVarRaw, result);
                }

                // The file write has its own catch, so the outer catch reports only failures from
                // the service call or from storing the variable.
                if (!string.IsNullOrEmpty(resultsFileRaw))
                {
                    try
                    {
                        // WriteAllText replaces any existing file, and the variable has already
                        // been set by then, so a write failure still leaves the results in the
                        // variable.
                        File.WriteAllText(resultsFileRaw, result);
                    }
                    catch (Exception ex)
                    {
                        // The file path is added to the localized message, so the report shows
                        // which target failed.
                        _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file", "Could not write results to file ") + resultsFileRaw, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Service errors pass an empty message, so only the exception describes the
                // failure.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, "", ex);
            }
        }

        #endregion



    }
}
