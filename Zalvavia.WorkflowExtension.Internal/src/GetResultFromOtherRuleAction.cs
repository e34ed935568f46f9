/*
 * Copies results from another rule's activity report into the current action as findings. The
 * report for rule_guid is fetched and the xpath is run against it. Each matched node adds one
 * finding whose single argument is that node's inner text. A failed lookup or a missing report is
 * only logged, and the action returns without findings and without calling HandleError.
 */
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetResultFromOtherRuleAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetResultFromOtherRuleAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "rule_guid",
        "xpath"
    };

    public GetResultFromOtherRuleAction(IWorkflowEngine engine, ILogger<GetResultFromOtherRuleAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.GetResultFromOtherRule.ToString();
    public string Category => "Internal";
    public string Subject => "Flow Control";
    public string Name => "Get result from other rule";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A null rule_guid becomes an empty string before the lookup.
        var ruleGuid = parameters.GetParameterResolved("rule_guid", false) ?? string.Empty;
        var xpath = parameters.GetParameterResolved("xpath");

        // Declared outside the try so the result can be used after the catch, which returns early
        // on any lookup failure.
        IActivityResult activityResult;
        try
        {
            activityResult = _engine.Reporting.GetActivityResult(ruleGuid);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not resolve other rule's results: {0}", ruleGuid);
            return;
        }

        if (activityResult.ActivityReport == null)
        {
            _logger.LogError("Could not resolve other rule's results: {0}", ruleGuid);
            return;
        }
        
        var results = activityResult.ActivityReport.SelectNodes(xpath);
        if (results is null)
        {
            return;
        }

        // Example: an xpath that matches three nodes adds three findings in document order, each
        // with the same localized message and its own node text.
        foreach (XmlNode result in results)
        {
            _engine.Reporting.AddFinding(action, null, null,
                _engine.Localization.AddWrapper("i18n_txt_rpt_general_result_from_other_rule"), false,
                false, false, [result.InnerText]);
        }
    }
}
