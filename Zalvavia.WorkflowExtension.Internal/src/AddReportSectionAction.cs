/*
 * Adds a section to a report panel through Reporting.AddSection. The header columns come from
 * every parameter that is not one of the named settings. When save_success_to names a variable,
 * AddSection's boolean result is stored there as "True" or "False". Exceptions are not caught.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    public class AddReportSectionAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<AddReportSectionAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "panel_id",
            "section_id",
            "title",
            "header",
            "save_success_to",
            "from_xml"
        };

        public AddReportSectionAction(IWorkflowEngine engine, ILogger<AddReportSectionAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.AddReportSection.ToString();

        public string Category => "Internal";

        public string Subject => "Reporting";

        public string Name => "Add Report Section";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string panelId = parameters.GetParameterResolved("panel_id", false, "");
            string sectionId = parameters.GetParameterResolved("section_id", false, "");
            string title = parameters.GetParameterResolved("title", false, "");

            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
            string fromXml = parameters.GetParameterResolved("from_xml", false, "").Trim();

            // Headers are gathered in the order Names yields them. The header parameter itself is
            // collected by this loop because it is not excluded, and any other extra parameter
            // name becomes one more header.
            List<string> headers = [];

            foreach (string param in parameters.Names)
            {
                // The exclusion uses ordinal, case-sensitive Equals, so a parameter named Title
                // would be taken as a header.
                if (!param.Equals("panel_id") &&
                    !param.Equals("section_id") &&
                    !param.Equals("title") &&
                    !param.Equals("save_success_to") &&
                    !param.Equals("from_xml"))
                {
                    var headerValue = parameters.GetParameterResolved(param, false, "");
                    headers.Add(headerValue);
                }
            }

            // The headers are passed after the fixed arguments, in the order they were collected.
            var success = _engine.Reporting.AddSection(panelId, sectionId, title, fromXml, [.. headers]);

            if (!String.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, success.ToString());
            }
        }
    }
}
