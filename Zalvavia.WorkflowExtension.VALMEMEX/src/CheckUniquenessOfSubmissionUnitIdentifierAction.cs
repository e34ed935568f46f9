/*
 * Checks whether a submission unit known to the cache has the same submission unit root identifier
 * as the current unit. A use_global_scope switch is passed through to the cache lookup. When a
 * unit is returned, one item goes into the XML list and one finding is raised through the engine.
 * The finding names the root, that unit's application identifier and its sequence number. The list
 * is stored in a named result variable, and any exception is passed to the engine's error handler.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckUniquenessOfSubmissionUnitIdentifierAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Names of the parameters Execute reads; use_global_scope is the one this action adds to the
    /// shared four.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "use_global_scope"
    };

    public CheckUniquenessOfSubmissionUnitIdentifierAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    // From IWorkflowExtensionAction
    public string Id => ActionIds.CheckUniquenessOfSubmissionUnitIdentifier.ToString();

    // From IWorkflowExtensionAction
    public string Category => "VALMEMEX (eCTD 4.0)";

    // From IWorkflowExtensionAction
    public string Subject => "General";

    // From IWorkflowExtensionAction
    public string Name => "Check uniqueness of Submission Unit identifier";

    // From IWorkflowExtensionAction
    public string LicenseKey => "eCTD";

    // From IWorkflowExtensionAction
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
        // Defaults to false and is passed unchanged to the cache, whose lookup decides which units
        // are searched.
        bool useGlobalScope = _engine.BoolFromString(parameters.GetParameterResolved("use_global_scope", false, "false").Trim());

        // Success is preset to true and the error and result variables are cleared before the
        // lookup, so they hold defined values before any finding or error handling.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var result = new XElement("items");
            // Null means no clash, which leaves the list empty; it then serialises as <items />.
            var submissionUnit = _submissionCache.GetSubmissionUnitWithSameSubmissionUnitIdRoot(useGlobalScope);

            if (submissionUnit != null)
            {
                // target_id joins three values with "|": the current unit root, the application
                // identifier the configuration derives for the found unit, and that unit's
                // sequence number, e.g. "U|A|0004".
                result.Add(new XElement("item",
                    new XAttribute("target_id", $"{_submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(submissionUnit)}|{submissionUnit.SequenceNumber}"),
                    new XAttribute("error_code", "duplicated_submission_unit_id")));

                // The finding text receives the same three values in the same order as target_id.
                var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate_finding", _submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(submissionUnit), submissionUnit.SequenceNumber);
                _engine.AddFinding(action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate"),
                    false, finding);
            }

            // The XML is written on one line; with no variable named, only the finding remains.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, result.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the cache lookup, is reported here, and the result
            // variable keeps the empty value set above.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_error"), ex);
        }
    }
}
