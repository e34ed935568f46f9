/*
 * Reads the severity results for a group from a job's engine listener and stores them as XML in a
 * workflow variable. Execute resolves the parameters and rejects an empty group_id through
 * HandleError. It then fetches the listener for job_id and passes the group's severities to
 * GenerateResultsAndSaveToVariable, which builds and stores the document. An empty result counts
 * as a failure: the helper throws after saving, and Execute's catch sends that, and any listener
 * error, to HandleError. So save_success_to is set only when at least one severity came back.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetGroupResultsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetGroupResultsAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "group_id",
        "save_to_variable",
        "save_success_to",
        "report_error",
        "save_error_to"
    };

    public GetGroupResultsAction(IWorkflowEngine engine, ILogger<GetGroupResultsAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.GetGroupResults.ToString();
    public string Category => "Internal";
    public string Subject => "Workflow Engine";
    public string Name => "Get group results";
    public string LicenseKey => "General";

    /// <summary>
    /// Builds a severities root with one severity child per result, holding name, color, counter
    /// and level. I18N is added only when that value is non-null, and XElement ignores the null
    /// content argument, so no empty element is written. For two severities the root gets two
    /// children.
    /// </summary>
    private void GenerateResultsAndSaveToVariable(IEnumerable<ISeverity> results, string saveToVariable)
    {
        var xDoc = new XDocument();
        var root = new XElement("severities");
        xDoc.Add(root);

        foreach (var severity in results)
        {
            root.Add(new XElement("severity",
                new XElement("name", severity.Name),
                new XElement("color", severity.Color),
                new XElement("counter", severity.Counter),
                new XElement("level", severity.Level),
                severity.I18N != null ? new XElement("I18N", severity.I18N) : null
            ));
        }

        // The document is saved before the emptiness check. A group with no results therefore
        // still leaves an empty severities element in the variable, even though the method then
        // throws.
        if (!string.IsNullOrEmpty(saveToVariable))
        {
            _engine.SetVariableWithIndirection<string>(saveToVariable, xDoc.ToString());
        }

        if (xDoc.Root != null && !xDoc.Root.HasElements)
        {
            throw new Exception("Group not found or not executed.");
        }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var groupId = parameters.GetParameterResolved("group_id");
        var saveToVariable = parameters.GetParameterResolved("save_to_variable").Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var reportError =
            _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

        // Only group_id is checked here; job_id is passed to GetEngineListener exactly as
        // resolved.
        if (string.IsNullOrEmpty(groupId))
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                "group_id can't be empty.", null);
            return;
        }

        try
        {
            var engineListener = _engine.GetEngineListener(jobId);
            // Any exception from the listener lookup, from GetGroupResults, or from the
            // empty-result throw lands in the catch below, skipping the success flag.
            GenerateResultsAndSaveToVariable(engineListener.GetGroupResults(groupId), saveToVariable);

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }
        }
        catch (Exception exception)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine",
                    "Accessing remote Workflow Engine failed."), exception);
        }
    }
}
