using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'LoadCustomResources'.
    /// </summary>
    public class LoadCustomResourcesAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<LoadCustomResourcesAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LoadCustomResourcesAction"/> class.
        /// </summary>
        public LoadCustomResourcesAction(IWorkflowEngine engine, ILogger<LoadCustomResourcesAction> logger)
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
            "resource_name",
            "culture",
            "resx_path",
            "log_errors",
            "scope",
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
        public string Id => ActionIds.LoadCustomResources.ToString();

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
        public string Name => "Load custom resources";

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
            var resourceNameRaw = parameters.GetParameterResolved("resource_name");
            // The culture, resx path and scope are passed to the listener untrimmed.
            var cultureRaw = parameters.GetParameterResolved("culture");
            var resxPathRaw = parameters.GetParameterResolved("resx_path");
            // log_errors is read without the "false" default that the other flags use, so its
            // value depends on how BoolFromString handles an absent value.
            var shouldLogErrors = _engine.BoolFromString(parameters.GetParameterResolved("log_errors"));
            var scopeRaw = parameters.GetParameterResolved("scope");
            var successVarRaw = parameters.GetParameterResolved("save_success_to").Trim();
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var errorVarRaw = parameters.GetParameterResolved("save_error_to").Trim();

            try
            {
                // The listener returns a bool, so a load that fails without throwing still reaches
                // the success write below, with false.
                var result = _engine.GetEngineListener(jobIdRaw).LoadCustomResourcesBool(resourceNameRaw, cultureRaw, resxPathRaw, shouldLogErrors, scopeRaw);
                if (!string.IsNullOrEmpty(successVarRaw))
                {
                    // bool.ToString gives "True" or "False"; lowering it gives "true" or "false",
                    // matching the literal the other actions write.
                    _engine.SetVariable(successVarRaw, result.ToString().ToLower());
                }
            }
            catch (Exception ex)
            {
                // Only exceptions reach this handler; a false result is stored in the success
                // variable and is not reported as an error.
                _engine.HandleError(action, successVarRaw, errorVarRaw, shouldReportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), ex);
            }
        }

        #endregion



    }
}
