/*
 * Declares no parameters, and Execute does nothing. Running this action therefore resolves
 * nothing, writes no variables and reports no errors.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class DummyAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<DummyAction> _logger;

    /// <summary>
    /// The empty array means the action accepts no parameters at all.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = Array.Empty<string>();

    public DummyAction(
        IWorkflowEngine engine,
        ILogger<DummyAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // just do nothing
    }

    public string Id { get; } = ActionIds.Dummy.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Flow Control";
    public string Name { get; } = "Do nothing";
    public string LicenseKey { get; } = "General";
}
