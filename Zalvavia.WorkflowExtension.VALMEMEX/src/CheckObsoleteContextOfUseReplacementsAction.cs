/*
 * Reports context-of-use replacements in the current submission unit that point at something
 * already deleted, replaced or suspended in the submission cache. Each hit becomes an item element
 * and a workflow finding. For each context of use in the current unit, the code gathers the ids it
 * replaces, plus its own id when it is suspended, and sends each id down one of two paths. When
 * forward compatibility is allowed and the id has an extension, the id is resolved to a leaf and
 * checked against deleted, replaced or appended leafs. Otherwise its root is resolved to a cached
 * context of use and checked for suspension or an existing replacement. The items are written as
 * unformatted XML to the result variable, and any exception goes to the engine's error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Check for obsolete Context of Use replacements action.
/// </summary>
/// <seealso cref="IWorkflowExtensionAction" />
public class CheckObsoleteContextOfUseReplacementsAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    /// <inheritdoc/>
    public string Id => ActionIds.CheckObsoleteContextOfUseReplacements.ToString();

    /// <inheritdoc/>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <inheritdoc/>
    public string Subject => "General";

    /// <inheritdoc/>
    public string Name => "Check for obsolete Context of Use replacements";

    /// <inheritdoc/>
    public string? LicenseKey => "eCTD";

    /// <inheritdoc/>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Output variable names default to an empty string and are trimmed, so stray whitespace
        // never becomes part of a name. report_error defaults to "false".
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Assume success, set to false on error
        engine.SetVariable(saveSuccessTo, true);
        // Error and result outputs are cleared up front, so a run that finds nothing or throws
        // early does not leave earlier values behind.
        engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            // Root of the result document. Each detected problem adds one item child with a
            // pipe-separated target_id and an error_code.
            var items = new XElement("items");
            // Cache-wide context of uses that carry an id extension or at least one replace entry
            // with an extension. They are the only candidates given to the leaf-modification
            // lookups below, each further narrowed there.
            var contextOfUses = submissionCache.GetContextOfUses().Where(c => !string.IsNullOrEmpty(c.IdExtension) || c.Replaces.Any(r => !string.IsNullOrEmpty(r.ReplaceIdExtension))).ToArray();
            // All cached leafs, filtered later by operation: delete for the first lookup, replace
            // or append for the second.
            var leafs = submissionCache.GetLeafs();
            var submissionUnit = submissionCache.CurrentSubmissionUnit;
            // Read once for the current unit. It decides, for every id with an extension, whether
            // the leaf path or the context-of-use path is used.
            var forwardCompatibilityAllowed = submissionCacheConfiguration.IsForwardCompatibilityAllowed(submissionUnit);

            foreach (var contextOfUseFromCurrentSubmissionUnit in submissionUnit.ContextOfUses)
            {
                // One (extension, root) pair per replace entry. It is kept as a list so a
                // suspended context of use can add its own id below.
                var replaceIdsForCheck = contextOfUseFromCurrentSubmissionUnit.Replaces.Select(contextOfUseReplace => (contextOfUseReplace.ReplaceIdExtension, contextOfUseReplace.ReplaceIdRoot)).ToList();

                // A suspended context of use puts its own id through the same checks as the ids it
                // replaces.
                if (contextOfUseFromCurrentSubmissionUnit.IsSuspended)
                {
                    replaceIdsForCheck.Add((contextOfUseFromCurrentSubmissionUnit.IdExtension, contextOfUseFromCurrentSubmissionUnit.IdRoot));
                }

                // Ids with an empty extension always take the else branch, whatever the
                // forward-compatibility setting.
                foreach (var (idExtension, idRoot) in replaceIdsForCheck)
                {
                    // value of null or empty is destroyed form of cou, should not produce error
                    // check only leaf replacing forms of used declaration
                    if (forwardCompatibilityAllowed && !string.IsNullOrEmpty(idExtension))
                    {
                        // Resolves the extension to the leaf it refers to. If no leaf is found,
                        // this id produces no finding.
                        if (submissionCache.IsReferencedLeafFound(idExtension, out var referencedLeafActual))
                        {
                            // find if leaf already does replace with other than deleted cou
                            // or if leaf was deleted it should not have proceeding replace
                            if (submissionCache.IsLeafAlreadyModified(referencedLeafActual, contextOfUses.Where(c => !string.IsNullOrEmpty(c.IdExtension) && c.IsSuspended).ToArray(), leafs.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false).ToArray(), out var foundSubmissionUnit, out var foundExtension, true))
                            {
                                // target_id is replaced extension | extension found by the lookup
                                // | application identifier | sequence number of the unit where it
                                // was found. The null-conditional leaves the last part empty when
                                // no unit came back.
                                items.Add(new XElement("item", new XAttribute("target_id", $"{idExtension}|{foundExtension}|{submissionCacheConfiguration.GetApplicationIdentifier(foundSubmissionUnit)}|{foundSubmissionUnit?.SequenceNumber}"), new XAttribute("error_code", "related_leaf_is_deleted")));
                                var finding = engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement_finding", idExtension, foundExtension, submissionCacheConfiguration.GetApplicationIdentifier(foundSubmissionUnit), foundSubmissionUnit?.SequenceNumber);
                                // Findings pass the same saveSuccessTo and reportError read at the
                                // start. The heading and the detail text are separate localized
                                // wrappers.
                                WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement"), false, finding);
                            }
                            // find if leaf already replaced with non suspended cou
                            // leaf not replaced can have multiple replaces
                            else if (submissionCache.IsLeafAlreadyModified(referencedLeafActual, contextOfUses.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(), leafs.Where(l => (l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) ?? false) || (l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), out foundSubmissionUnit, out foundExtension, false))
                            {
                                // This lookup runs only when the deletion lookup found nothing, so
                                // one replaced id yields at most one leaf finding. Candidates here
                                // are context of uses with an extended replace entry and leafs
                                // whose operation is replace or append, matched
                                // case-insensitively. The final flag is false instead of true.
                                items.Add(new XElement("item", new XAttribute("target_id", $"{idExtension}|{foundExtension}|{submissionCacheConfiguration.GetApplicationIdentifier(foundSubmissionUnit)}|{foundSubmissionUnit?.SequenceNumber}"), new XAttribute("error_code", "related_leaf_already_replaced")));
                                var finding = engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement_finding", idExtension, foundExtension, submissionCacheConfiguration.GetApplicationIdentifier(foundSubmissionUnit), foundSubmissionUnit?.SequenceNumber);
                                WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement"), false, finding);
                            }
                        }
                    }
                    else
                    {
                        // The root is looked up as a cached context of use. A null result yields
                        // no finding.
                        var targetCou = submissionCache.GetContextOfUse(idRoot, false);
                        if (targetCou != null)
                        {
                            // shouldn't replace suspended
                            if (targetCou.IsSuspended)
                            {
                                // The owning submission unit of the suspended target only
                                // identifies it in the report. This target_id has three parts:
                                // root | application identifier | sequence number.
                                var foundByCouTargetId = submissionCache.GetSubmissionUnit(targetCou.SubmissionUnitIdFk);
                                items.Add(new XElement("item", new XAttribute("target_id", $"{idRoot}|{submissionCacheConfiguration.GetApplicationIdentifier(foundByCouTargetId)}|{foundByCouTargetId?.SequenceNumber}"), new XAttribute("error_code", "related_cou_already_suspended")));
                                var finding = engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement_finding", idRoot, submissionCacheConfiguration.GetApplicationIdentifier(foundByCouTargetId), foundByCouTargetId?.SequenceNumber);
                                WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement"), false, finding);
                            }
                            // should be most actual cou, but need backcheck as (priority, sequence) value can be wrong
                            else
                            {
                                // A target that is not suspended is still reported when the cache
                                // holds a context of use replacing its root.
                                var replacement = submissionCache.GetContextOfUseReplacement(targetCou.IdRoot);
                                if (replacement != null)
                                {
                                    var foundByReplacementIdRoot = submissionCache.GetSubmissionUnit(replacement.SubmissionUnitIdFk);
                                    // The four-part target_id carries the replacing context of
                                    // use's root and the sequence of the unit that holds it,
                                    // instead of the target's own unit.
                                    items.Add(new XElement("item", new XAttribute("target_id", $"{idRoot}|{replacement.IdRoot}|{submissionCacheConfiguration.GetApplicationIdentifier(foundByReplacementIdRoot)}|{foundByReplacementIdRoot?.SequenceNumber}"), new XAttribute("error_code", "related_cou_already_replaced")));
                                    var finding = engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement_finding", idRoot, replacement.IdRoot, submissionCacheConfiguration.GetApplicationIdentifier(foundByReplacementIdRoot), foundByReplacementIdRoot?.SequenceNumber);
                                    WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement"), false, finding);
                                }
                            }
                        }
                    }
                }
            }

            // Without a result variable, the items are built but discarded. Findings were still
            // raised through AddFinding.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // DisableFormatting keeps the XML on one line. A run with no hits stores "<items
                // />".
                engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the check before the result is written, so partial items never
            // reach the result variable. The output variables and reportError are handed to
            // HandleError.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, engine.Localization.AddWrapper("i18n_txt_rpt_obsolete_cou_replacement_error"), ex);
        }
    }
}
