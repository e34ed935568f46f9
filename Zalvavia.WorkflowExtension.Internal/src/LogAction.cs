using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'Log'.
    /// </summary>
    public class LogAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<LogAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LogAction"/> class.
        /// </summary>
        public LogAction(IWorkflowEngine engine, ILogger<LogAction> logger)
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
            "text",
            "is_error",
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
        public string Id => ActionIds.Log.ToString();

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
        public string Name => "Log";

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
            var text = parameters.GetParameterResolved("text");
            // is_error has no "false" default here, unlike in LogOutputAction.
            var isError = _engine.BoolFromString(parameters.GetParameterResolved("is_error"));
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var errorVarRaw = parameters.GetParameterResolved("save_error_to").Trim();

            // The log entry is written through the job's listener, not through the local ILogger.
            try
            {
                // The text is sent as it is, with no trimming or localization.
                _engine.GetEngineListener(jobIdRaw).Log(text, isError);
                // The success flag is written only after Log returns without throwing.
                if (!string.IsNullOrEmpty(successVarRaw))
                {
                    _engine.SetVariable(successVarRaw, "true");
                }
            }
            catch (Exception ex)
            {
                // A failed lookup or Log call is reported with the shared localized text and the
                // exception.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), ex);
            }
        }

        #endregion



    }
}
