/*
 * Adds a report panel through Reporting.AddPanel and can store the boolean result in a workflow
 * variable. Values are passed on as read, with empty strings for absent ones, so AddPanel alone
 * decides what an empty parent_panel_id or from_xml means. Exceptions are not caught here.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal
{
    public class AddReportPanelAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<AddReportPanelAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "panel_id",
            "title",
            "save_success_to",
            "parent_panel_id",
            "is_expanded",
            "from_xml"
        };

        public AddReportPanelAction(IWorkflowEngine engine, ILogger<AddReportPanelAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.AddReportPanel.ToString();

        public string Category => "Internal";

        public string Subject => "Reporting";

        public string Name => "Add Report Panel";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string panelId = parameters.GetParameterResolved("panel_id", false, "");
            string parentPanelId = parameters.GetParameterResolved("parent_panel_id", false, "");
            string title = parameters.GetParameterResolved("title", false, "");

            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
            bool isExpanded = _engine.BoolFromString(parameters.GetParameterResolved("is_expanded", false, "false"));
            // Only save_success_to and from_xml are trimmed. The ids and the title are passed
            // unchanged.
            string fromXml = parameters.GetParameterResolved("from_xml", false, "").Trim();

            var success = _engine.Reporting.AddPanel(panelId, parentPanelId, title, isExpanded, fromXml);

            if (!String.IsNullOrEmpty(saveSuccessTo))
            {
                // bool.ToString gives "True" or "False" with a capital first letter, and that is
                // the text stored in the variable.
                _engine.SetVariable(saveSuccessTo, success.ToString());
            }
        }
    }
}
