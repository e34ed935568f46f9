/*
 * Aborts a running workflow job through the engine. Execute reads its parameters, looks up the
 * job's listener by job_id, tells it to abort, and records the outcome in workflow variables. Both
 * the job lookup and the boolean parsing come from the engine. Any exception, including one thrown
 * by the lookup itself, goes to the engine's shared HandleError instead of leaving Execute.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    public class AbortAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<AbortAction> _logger;

        /// <summary>
        /// These are the parameter names the action accepts. Execute reads every one of them as
        /// optional, falling back to a default.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "job_id",
            "keep_reports",
            "save_success_to",
            "report_error",
            "save_error_to"
        };

        public AbortAction(IWorkflowEngine engine, ILogger<AbortAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.Abort.ToString();

        public string Category => "Internal";

        public string Subject => "Workflow Engine";

        public string Name => "Abort";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // job_id defaults to an empty string, and that value is passed to GetEngineListener
            // unchanged.
            string jobId = parameters.GetParameterResolved("job_id", false, String.Empty);
            bool keepReports = _engine.BoolFromString(parameters.GetParameterResolved("keep_reports", false, "false"));

            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, String.Empty);

            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, String.Empty);

            try
            {
                var eng = _engine.GetEngineListener(jobId);
                eng.Abort(keepReports);

                // The success variable is written only after Abort returns. If the lookup or the
                // abort throws, the variables are left to HandleError.
                if (!String.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                // This call passes both the localization key and a fallback English text for the
                // error message.
                _engine.HandleError(action,
                                    saveSuccessTo,
                                    saveErrorTo,
                                    reportError,
                                    String.Empty,
                                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                                    e);
            }
        }
    }
}
