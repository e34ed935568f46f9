/*
 * Adds one context entry to the report by passing the i18n and value parameters straight to
 * Reporting.AddContext. Both default to an empty string. The action sets no variables and catches
 * nothing, so any exception from AddContext propagates out of Execute.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal;

public class AddReportContextAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<AddReportContextAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "i18n",
        "value"
    };

    public AddReportContextAction(IWorkflowEngine engine, ILogger<AddReportContextAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.AddReportContext.ToString();

    public string Category => "Internal";

    public string Subject => "Reporting";

    public string Name => "Add Report Context";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string i18n = parameters.GetParameterResolved("i18n", false, "");
        string value = parameters.GetParameterResolved("value", false, "");

        _engine.Reporting.AddContext(i18n, value);
    }
}
