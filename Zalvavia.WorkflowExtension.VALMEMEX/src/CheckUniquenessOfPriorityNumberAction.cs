/*
 * Finds contexts of use whose priority numbers collide, with equality decided by
 * ContextOfUsePriorityNumberComparer. The first pass fills a set with the current submission
 * unit's active contexts of use, using earlier data for updates, and reports each one the set
 * rejects. The second pass walks the cache's contexts of use, skips those replaced, suspended or
 * updated in the current unit, and reports each that matches an entry in the set. Findings go to
 * the engine and items to an XML list stored in a variable if one is named; exceptions go to the
 * engine's error handler.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckUniquenessOfPriorityNumberAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ICvMappingManager _cvMappingManager;
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Names of the parameters Execute reads; each is optional and resolved with a default.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };

    public CheckUniquenessOfPriorityNumberAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _cvMappingManager = cvMappingManager;
        _submissionCache = submissionCache;
    }

    // From IWorkflowExtensionAction
    public string Id => ActionIds.CheckUniquenessOfPriorityNumber.ToString();

    // From IWorkflowExtensionAction
    public string Category => "VALMEMEX (eCTD 4.0)";

    // From IWorkflowExtensionAction
    public string Subject => "FDA";

    // From IWorkflowExtensionAction
    public string Name => "Check uniqueness of priority number";

    // From IWorkflowExtensionAction
    public string LicenseKey => "eCTD";

    // From IWorkflowExtensionAction
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success is preset to true and the error and result variables are cleared before any
        // check runs.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var result = new XElement("items");

            // Check duplicates within submission unit
            HashSet<ContextOfUse> contextOfUses = new HashSet<ContextOfUse>(new ContextOfUsePriorityNumberComparer());

            // Inactive contexts of use take no part: they are neither added to the set nor
            // reported.
            foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                if (contextOfUse.IsActive)
                {
                    var cou = contextOfUse;

                    // handling context of use update in sending process
                    if (contextOfUse.IsUpdate)
                    {
                        // For an update, the earlier context of use with the same root is fetched.
                        // If none exists, the update is skipped without a finding and is not added
                        // to the set.
                        var earlierCou = _submissionCache.GetContextOfUse(contextOfUse.IdRoot, false);

                        if (earlierCou == null)
                        {
                            continue;
                        }

                        // The compared object keeps the earlier root, code and keywords but takes
                        // the new priority number. The keyword list is a new List holding the same
                        // keyword objects.
                        cou = new ContextOfUse
                        {
                            IdRoot = earlierCou.IdRoot,
                            Code = earlierCou.Code,
                            PriorityNumber = contextOfUse.PriorityNumber,
                            Keywords = new List<ContextOfUseKeyword>(earlierCou.Keywords),
                        };
                    }

                    // Each keyword is checked against the mapping manager's CV lookup before the
                    // set is consulted. ToList supplies the List needed for ForEach.
                    cou.Keywords.ToList().ForEach(k =>
                    {
                        k.CheckIfSenderDefined(_cvMappingManager.CvLookup);
                    });

                    // Duplicate check
                    if (!contextOfUses.Add(cou))
                    {
                        // TryGetValue returns the element already stored, which is the first one
                        // added with an equal key. For example, priority 2 on root B after root A
                        // gives target_id "2|B|<B's code>|A".
                        contextOfUses.TryGetValue(cou, out var existingOue);

                        result.Add(new XElement("item",
                            new XAttribute("target_id", $"{cou.PriorityNumber}|{cou.IdRoot}|{cou.Code}|{existingOue.IdRoot}"),
                            new XAttribute("error_code", "duplicated_priority_submission_unit")));

                        var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit_finding",
                            cou.PriorityNumber, cou.IdRoot, cou.Code, existingOue.IdRoot);
                        _engine.AddFinding(action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit"),
                            false, finding);
                    }
                }
            }

            // Check duplicates in batch
            foreach (var contextOfUse in _submissionCache.GetContextOfUses())
            {
                // Passes only when no replacement is recorded for the root in the cache or the
                // current unit, the context of use is not suspended in either place, and the
                // current unit holds no update with that root.
                if (!ContextOfUseDoesNotReplaceAnyRoot(contextOfUse.IdRoot) && !SuspendedInPreviousOrCurrentSubmissionUnit(contextOfUse) && !ContextOfUseIsUpdate(contextOfUse.IdRoot))
                {
                    contextOfUse.Keywords.ToList().ForEach(k =>
                    {
                        k.CheckIfSenderDefined(_cvMappingManager.CvLookup);
                    });

                    // Duplicate check
                    if (contextOfUses.TryGetValue(contextOfUse, out var existingOue))
                    {
                        var submissionUnit = _submissionCache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk);
                        // If the owning submission unit cannot be resolved, "unknown" stands in
                        // the target_id and the finding.
                        var seqNumber = submissionUnit?.SequenceNumber ?? "unknown";

                        result.Add(new XElement("item",
                            new XAttribute("target_id", $"{contextOfUse.PriorityNumber}|{existingOue.IdRoot}|{contextOfUse.Code}|{contextOfUse.IdRoot}|{seqNumber}"),
                            new XAttribute("error_code", "duplicated_priority_application")));

                        var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_application_finding",
                            contextOfUse.PriorityNumber, existingOue.IdRoot, contextOfUse.Code, contextOfUse.IdRoot, seqNumber);
                        _engine.AddFinding(action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_application"),
                            false, finding);
                    }
                }
            }

            // The XML is written on one line; with no variable named, it is discarded while
            // findings remain.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, result.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.Get("i18n_txt_rpt_check_priority_number_unique_error", null), ex);
        }

        // A context of use that is itself suspended counts as suspended. Otherwise the first
        // current-unit context of use with the same root decides, and no such entry counts as not
        // suspended.
        bool SuspendedInPreviousOrCurrentSubmissionUnit(ContextOfUse contextOfUse)
        {
            if (!contextOfUse.IsSuspended)
            {
                // context of use from current sub unit
                return _submissionCache.CurrentSubmissionUnit.ContextOfUses.FirstOrDefault(cou => cou.IdRoot == contextOfUse.IdRoot)?.IsSuspended ?? false;
            }
            else
            {
                // context of use from previous sub unit
                return true;
            }                      
        }
    }

    /// <summary>
    /// Returns true when the cache records a replacement for the root, or when any current-unit
    /// context of use lists the root in its Replaces. Execute negates the result, so such roots are
    /// left out of the batch check.
    /// </summary>
    private bool ContextOfUseDoesNotReplaceAnyRoot(string contextOfUseIdRoot)
    {
        return _submissionCache.GetContextOfUseReplacement(contextOfUseIdRoot) != null
            // or in current Submition Unit, the context of use replaces another context of use
            || _submissionCache.CurrentSubmissionUnit.ContextOfUses.FirstOrDefault(cou => cou.Replaces.Any(r => r.ReplaceIdRoot == contextOfUseIdRoot)) != null;
    }

    /// <summary>
    /// True when the current unit has a context of use with this root marked as an update; the
    /// first pass already covered it using the earlier data.
    /// </summary>
    private bool ContextOfUseIsUpdate(string contextOfUseIdRoot)
    {
        return _submissionCache.CurrentSubmissionUnit.ContextOfUses.Any(cou => cou.IdRoot == contextOfUseIdRoot && cou.IsUpdate);
    }
}
