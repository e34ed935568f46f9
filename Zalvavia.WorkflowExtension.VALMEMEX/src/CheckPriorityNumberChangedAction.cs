/*
 * Reports context-of-use priority numbers that disagree with the update flag in the current
 * submission unit. Context of uses marked as updates are compared with the cached context of use
 * of the same root and flagged when the priority number did not change. Those not marked as
 * updates are flagged when the cached priority number differs. Each hit adds an item element and a
 * workflow finding. The items are stored as unformatted XML when a result variable is given, and
 * exceptions go to the engine's error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Check if priority number changed action.
/// </summary>
/// <seealso cref="IWorkflowExtensionAction" />
public class CheckPriorityNumberChangedAction(IWorkflowEngine engine, ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    /// <inheritdoc/>
    public string Id => ActionIds.CheckPriorityNumberChanged.ToString();

    /// <inheritdoc/>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <inheritdoc/>
    public string Subject => "General";

    /// <inheritdoc/>
    public string Name => "Check if priority number changed";

    /// <inheritdoc/>
    public string? LicenseKey => "eCTD";

    /// <inheritdoc/>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Output names default to an empty string and are trimmed. report_error defaults to
        // "false".
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Assume success, set to false on error
        engine.SetVariable(saveSuccessTo, true);
        // Clears error and result outputs so nothing from an earlier run survives a run with no
        // findings.
        engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var items = new XElement("items");
            // Context of uses whose root equals this fixed identifier are left out of both checks.
            // The list is built once and filtered by IsUpdate twice below.
            var contextsOfUse = submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => cou.IdRoot != "2.16.840.1.113883.3.989.2.2.1.13.1").ToList();
            foreach (var contextOfUseFromCurrentSubmissionUnit in contextsOfUse.Where(cou => cou.IsUpdate))
            {
                // Cached context of use with the same root. A null result gives no finding, so an
                // update with nothing cached to compare against passes.
                var cou = submissionCache.GetContextOfUse(contextOfUseFromCurrentSubmissionUnit.IdRoot, false);
                if (cou != null && cou.PriorityNumber == contextOfUseFromCurrentSubmissionUnit.PriorityNumber)
                {
                    // Sequence of the unit holding the cached version, or "unknown" when that unit
                    // or its sequence is missing.
                    var originSequence = submissionCache.GetSubmissionUnit(cou.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                    // target_id is new priority | root | origin sequence. For example, priority 2
                    // unchanged from sequence 0001 gives "2|root|0001".
                    items.Add(new XElement("item", new XAttribute("target_id", $"{contextOfUseFromCurrentSubmissionUnit.PriorityNumber}|{contextOfUseFromCurrentSubmissionUnit.IdRoot}|{originSequence}"), new XAttribute("error_code", "priority_number_same")));
                    var finding = engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same_finding", contextOfUseFromCurrentSubmissionUnit.PriorityNumber, contextOfUseFromCurrentSubmissionUnit.IdRoot, originSequence);
                    WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same"), false, finding);
                }
            }

            foreach (var contextOfUseFromCurrentSubmissionUnit in contextsOfUse.Where(cou => !cou.IsUpdate))
            {
                // The cached version is looked up by root, the same way as in the update loop.
                var contextOfUseCache = submissionCache.GetContextOfUse(contextOfUseFromCurrentSubmissionUnit.IdRoot, false);
                // Fixes multiplying findings when more than one sequence containing cou with given idRoot exists.
                if (contextOfUseCache != null && contextOfUseCache.PriorityNumber != contextOfUseFromCurrentSubmissionUnit.PriorityNumber)
                {
                    // Same "unknown" fallback as in the update loop.
                    var originSequence = submissionCache.GetSubmissionUnit(contextOfUseCache.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                    // Field order differs from the update case: root | cached priority | origin
                    // sequence | new priority. For example, cached priority 1 from sequence 0002
                    // and a current priority of 3 without the update flag give "root|1|0002|3".
                    items.Add(new XElement("item", new XAttribute("target_id", $"{contextOfUseFromCurrentSubmissionUnit.IdRoot}|{contextOfUseCache.PriorityNumber}|{originSequence}|{contextOfUseFromCurrentSubmissionUnit.PriorityNumber}"), new XAttribute("error_code", "missing_priority_update_flag")));
                    var finding = engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag_finding", contextOfUseFromCurrentSubmissionUnit.IdRoot, contextOfUseCache.PriorityNumber, originSequence, contextOfUseFromCurrentSubmissionUnit.PriorityNumber);
                    WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag"), false, finding);
                }
            }

            // The result is stored only when a result variable was named. Findings are raised
            // either way.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // An exception stops both loops. Items collected so far are not written, and
            // HandleError receives the output variables and reportError.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_changed_error"), ex);
        }
    }
}
