/*
 * Reports keyword identifiers in the current submission unit that clash, first among the unit's
 * own keywords and then with keywords the submission cache finds by code system and code. Both
 * passes add item elements to one XML list and raise a finding through the engine for each clash.
 * The list is written to a workflow variable at the end if one is named. Output variables are
 * reset before the checks, and any exception goes to the engine's error handler with the same
 * variable names.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckUniquenessOfKeywordIdentifiersAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Names of the parameters Execute reads; each is optional and resolved with a default.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "report_different_display_name",
        "report_same_display_name"
    };

    public CheckUniquenessOfKeywordIdentifiersAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    // From IWorkflowExtensionAction
    public string Id => ActionIds.CheckUniquenessOfKeywordIdentifiers.ToString();

    // From IWorkflowExtensionAction
    public string Category => "VALMEMEX (eCTD 4.0)";

    // From IWorkflowExtensionAction
    public string Subject => "General";

    // From IWorkflowExtensionAction
    public string Name => "Check uniqueness of Keyword identifiers";

    // From IWorkflowExtensionAction
    public string LicenseKey => "eCTD";

    // From IWorkflowExtensionAction
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Both display-name switches default to false. They are passed unchanged to
        // IsKeywordUniquenessFinding, which, together with the type test, decides whether a clash
        // is reported.
        var reportDifferentDisplayName = _engine.BoolFromString(parameters.GetParameterResolved("report_different_display_name", false, "false").Trim());
        var reportSameDisplayName = _engine.BoolFromString(parameters.GetParameterResolved("report_same_display_name", false, "false").Trim());
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success is preset to true and the error and result variables are cleared before the try
        // block, so they hold defined values before any check or HandleError runs.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            // Each clash becomes an item with target_id and error_code attributes; with no clash
            // the list serialises as the empty element <items />.
            var result = new XElement("items");

            // Check duplicates within submission unit
            var groupsLargerThanOne = _submissionCache.CurrentSubmissionUnit.Keywords.GroupBy(k => k.Identifier).Where(g => g.Count() > 1);
            foreach (var group in groupsLargerThanOne)
            {
                // True when at least two keywords in the group share a display name value. The
                // type test is built the same way on Type, so a group whose keywords all have
                // different types is reported whatever the other flags say.
                var anyInconsistency = group.GroupBy(k => k.ValueDisplayNameValue).Where(g => g.Count() > 1).ToList().Any();
                var updateInitMultiValue = group.Any(k => k.IsUpdate);
                var anyTypeInconsistency = group.GroupBy(k => k.Type).Where(g => g.Count() > 1).Any();

                if (!anyTypeInconsistency || WorkflowExtensionVALMEMEX.IsKeywordUniquenessFinding(anyInconsistency, updateInitMultiValue, reportSameDisplayName, reportDifferentDisplayName))
                {
                    // target_id is the bare identifier, so three keywords with identifier "k1"
                    // yield one item "k1", not one per keyword.
                    result.Add(new XElement("item",
                        new XAttribute("target_id", group.Key),
                        new XAttribute("error_code", "duplicated_keyword_submission_unit")));

                    _engine.AddFinding(action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_in_submission_unit"),
                        false, group.Key);
                }
            }

            // Check duplicates in batch
            foreach (var keyword in _submissionCache.CurrentSubmissionUnit.Keywords)
            {
                // The match is by the current keyword's code system and code; null means no match
                // and the keyword is skipped.
                var contextOfUseKeyword = _submissionCache.GetKeyword(keyword.ValueCodeSystem, keyword.ValueCode);

                if (contextOfUseKeyword != null)
                {
                    // True only when the current keyword has a display name value equal to the
                    // matched one; a null value gives false. The type line is true when the types
                    // are equal, so differing types are reported regardless of the flags.
                    var anyInconsistency = keyword.ValueDisplayNameValue?.Equals(contextOfUseKeyword.ValueDisplayNameValue) ?? false;
                    var anyTypeInconsistency = keyword.Type.Equals(contextOfUseKeyword.Type);

                    if (!anyTypeInconsistency || WorkflowExtensionVALMEMEX.IsKeywordUniquenessFinding(anyInconsistency, keyword.IsUpdate, reportSameDisplayName, reportDifferentDisplayName))
                    {
                        // The unit holding the matched keyword supplies the sequence number. For
                        // example, "k1" matched in unit "0002" gives target_id "k1|0002", or
                        // "k1|unknown" when that unit cannot be resolved.
                        var submissionUnit = _submissionCache.GetSubmissionUnit(contextOfUseKeyword.SubmissionUnitIdFk);
                        var seqNumber = submissionUnit?.SequenceNumber ?? "unknown";

                        result.Add(new XElement("item",
                            new XAttribute("target_id", $"{keyword.Identifier}|{seqNumber}"),
                            new XAttribute("error_code", "duplicated_keyword_application")));


                        var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_finding",
                            keyword.ValueCode, keyword.ValueCodeSystem, seqNumber);
                        _engine.AddFinding(action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_application"),
                            false, finding);
                    }
                }
            }

            // Formatting is disabled, so the XML is one line. With no variable named, findings are
            // still raised but the list is dropped.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, result.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // An exception in either pass ends both checks, and items collected so far are not
            // written to the result variable.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_error"), ex);
        }
    }
}
