/*
 * Compares two dotted version strings using a chosen relation and stores the true/false outcome in
 * a workflow variable. Execute resolves every parameter first, checks both strings against the
 * version pattern, then parses them into System.Version and chooses the comparison from the
 * relation code. Each rejection goes to the engine's HandleError and returns before any variable
 * is written. Otherwise the success variable receives true and the result variable receives the
 * comparison outcome, each only when a name was supplied.
 */
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class CheckVersionAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<CheckVersionAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "expected_version",
        "actual_version",
        "save_success_to",
        "save_error_to",
        "report_error",
        "relation",
        "save_result_to",
    };

    private static readonly Regex VersionStringRegex = new (@"^[0-9]+\.[0-9]+(\.[0-9]+){0,2}$", RegexOptions.Compiled);

    public CheckVersionAction(
        IWorkflowEngine engine,
        ILogger<CheckVersionAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var expectedVersionString = parameters.GetParameterResolved("expected_version");
        var actualVersionString = parameters.GetParameterResolved("actual_version");
        var successVar = parameters.GetParameterResolved("save_success_to");
        var resultVar = parameters.GetParameterResolved("save_result_to");
        var errorVar = parameters.GetParameterResolved("save_error_to");
        // report_error defaults to "false" when the workflow does not supply it.
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
        var relation = parameters.GetParameterResolved("relation");

        // The null-or-empty test comes first because Regex.IsMatch throws on null.
        if (string.IsNullOrEmpty(expectedVersionString) || !VersionStringRegex.IsMatch(expectedVersionString))
        {
            _engine.HandleError(action, successVar, errorVar, 
                reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_internal_is_no_version_string", "\"{0}\" is no valid version string", expectedVersionString));
            return;
        }
        if (string.IsNullOrEmpty(actualVersionString) || !VersionStringRegex.IsMatch(actualVersionString))
        {
            _engine.HandleError(action, successVar, errorVar, 
                reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_internal_is_no_version_string", "\"{0}\" is no valid version string", actualVersionString));
            return;
        }
        // Version compares component by component, so "1.10" ranks above "1.9", unlike string
        // order. A missing component counts as lower than zero, so "1.2" is less than "1.2.0", and
        // "eq" between them yields false.
        var expectedVersion = new Version(expectedVersionString);
        var actualVersion = new Version(actualVersionString);
        bool result;

        // Recognised codes are ne, eq, le, lt, ge and gt. Any other value, including null, falls
        // through to the default branch.
        switch (relation)
        {
            case "ne":
                result = !actualVersion.Equals(expectedVersion);
                break;
            case "eq":
                result = actualVersion.Equals(expectedVersion);
                break;
            case "le":
                // Example: actual "2.0" against expected "2.1" gives a negative CompareTo, so "le"
                // yields true and "ge" yields false.
                result = actualVersion.CompareTo(expectedVersion) <= 0;
                break;
            case "lt":
                result = actualVersion.CompareTo(expectedVersion) < 0;
                break;
            case "ge":
                result = actualVersion.CompareTo(expectedVersion) >= 0;
                break;
            case "gt":
                result = actualVersion.CompareTo(expectedVersion) > 0;
                break;
            default:
                // An unknown relation is reported in the same way as an invalid version string,
                // and no variable is written.
                _engine.HandleError(action, successVar, errorVar, 
                    reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_internal_is_no_relation", "\"{0}\" is no valid relation", relation));
                return;
        }

        // Success means the comparison ran, not that it held. A false comparison still sets the
        // success variable to true, and the outcome itself goes only to the result variable.
        if (!string.IsNullOrWhiteSpace(successVar))
        {
            _engine.SetVariable(successVar, true);
        }

        if (!string.IsNullOrWhiteSpace(resultVar))
        {
            _engine.SetVariable(resultVar, result);
        }
    }

    public string Id { get; } = ActionIds.CheckVersion.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Versioning";
    public string Name { get; } = "Compare version";
    public string LicenseKey { get; } = "General";
}
