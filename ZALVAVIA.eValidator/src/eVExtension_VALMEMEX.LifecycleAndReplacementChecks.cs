/*
 * Runs four lifecycle checks on eCTD 4.0 submission data held in _submissionCache, comparing the
 * current submission unit with units and contexts of use cached from the lifecycle. The checks
 * cover priority numbers, values that must stay fixed, replacements of contexts of use that are
 * already suspended or replaced, and replacements of contexts of use defined in the same unit.
 * Each check follows one pattern. It resolves its action parameters and sets the success, error
 * and result variables to defaults. It then collects one "item" element per problem under an
 * "items" root and reports each problem through Extension.Finding. At the end it stores the
 * compact XML, and any exception is passed to Extension.HandleError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX {

        #region Check #3. Priority number is changed if it contains changes

       
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{F7704089-1415-40E9-AD4D-00C0BBD5A1E1}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check if priority number changed",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
            )]
        public void CheckPriorityNumberChanged(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
            // The returned index selects which implementation of the rule supplies the
            // ActionParameters read below, and the same index is passed to every Finding and
            // HandleError call.
            var implNr = Extension.GetActionParamsIndex(rule, modParams);
            var implParams = rule.Implementations[implNr].ActionParameters;
            var paramSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implParams, modParams).Trim();
            var paramSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implParams, modParams).Trim();
            var paramSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, implParams, modParams).Trim();
            // The resolved text is trimmed and turned into a bool by Misc.BoolFromString, with
            // "false" passed as the fallback text; the bool goes unchanged to every Finding and
            // HandleError call.
            var paramReportErrorAs = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implParams, modParams, false, "false").Trim());
            // Set default values
            Extension.SetVariable(paramSaveSuccessTo, true);
            // Defaults are written before the try block, so the variables hold defined values even
            // when the check throws or reports nothing.
            Extension.SetVariable(paramSaveErrorTo, string.Empty);
            Extension.SetVariable(paramSaveResultTo, string.Empty);

            try {
                // Collects one "item" per problem, each with a pipe-joined target_id and an
                // error_code, for the result variable written at the end.
                var xResult = new XElement("items");

                // Contexts of use whose IdRoot equals LEAF_REFERENCE_OID are dropped here, so
                // neither loop below looks at them.
                var contextOfUses = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => cou.IdRoot != LEAF_REFERENCE_OID).ToList();

                // A context of use marked as an update must carry a new priority number; if the
                // cached context with the same IdRoot has the same number, the update is reported.
                // Example: IsUpdate true, cached 3, current 3 gives target_id "3|root|seq".
                foreach (var contextOfUse in contextOfUses.Where(cou => cou.IsUpdate)) {
                    // A null result means no cached context of use has this IdRoot, and the entry
                    // is skipped without a finding.
                    var existingContextOfUse = _submissionCache.GetContextOfUse(contextOfUse.IdRoot);
                    if (existingContextOfUse != null && existingContextOfUse.PriorityNumber == contextOfUse.PriorityNumber) {
                        // Finds the submission unit that owns the cached context through
                        // SubmissionUnitIdFk; "unknown" is used when no unit matches.
                        var sequenceNumber = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.Id == existingContextOfUse.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                        xResult.Add(
                            new XElement(
                                "item",
                                new XAttribute("target_id", $"{contextOfUse.PriorityNumber}|{contextOfUse.IdRoot}|{sequenceNumber}"),
                                new XAttribute("error_code", "priority_number_same")));

                        var findingEntry = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same_finding", contextOfUse.PriorityNumber, contextOfUse.IdRoot,
                            sequenceNumber);
                        Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same"), false,
                            findingEntry);
                    }
                }

                // The reverse case: a context not marked as an update whose priority number
                // differs from the cached one. Example: cached 2, current 5 gives target_id
                // "root|2|seq|5" with error code missing_priority_update_flag.
                foreach (var contextOfUse in contextOfUses.Where(cou => !cou.IsUpdate)) {
                    var existingContextOfUse = _submissionCache.GetContextOfUse(contextOfUse.IdRoot);
                    if (existingContextOfUse != null && existingContextOfUse.PriorityNumber != contextOfUse.PriorityNumber) {
                        var sequenceNumber = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.Id == existingContextOfUse.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                        xResult.Add(
                            new XElement(
                                "item",
                                new XAttribute("target_id", $"{contextOfUse.IdRoot}|{existingContextOfUse.PriorityNumber}|{sequenceNumber}|{contextOfUse.PriorityNumber}"),
                                new XAttribute("error_code", "missing_priority_update_flag")));

                        var findingEntry = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag_finding", contextOfUse.IdRoot, existingContextOfUse.PriorityNumber, sequenceNumber,
                            contextOfUse.PriorityNumber);
                        Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag"), false,
                            findingEntry);
                    }
                }

                // The result is written only when a variable name was given. The named variable
                // receives the name of a second variable (the name plus "_"), and that second
                // variable holds the XML. Example: "res" gets "res_", and "res_" gets
                // "<items>…</items>".
                if (!string.IsNullOrEmpty(paramSaveResultTo)) {
                    Extension.SetVariable(paramSaveResultTo, paramSaveResultTo + "_");
                    Extension.SetVariable(paramSaveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex) {
                // Any exception from the lookups or reporting above ends up here, and the XML
                // gathered so far is not stored.
                Extension.HandleError(rule, implNr, paramSaveSuccessTo, paramSaveErrorTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_error"), ex);
            }
        }

        #endregion

        #region Check #15. Check for values that not change in a lifecycle

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A79FA9DC-E920-48ED-B7B8-A418E8CD47DF}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check that values not change in lifecycle",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_COMPARE_WITH,
            LicKey = "eCTD"
        )]
        public void CheckValuesNotChangeInLifecycle(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
            var implNr = Extension.GetActionParamsIndex(rule, modParams);
            var implParams = rule.Implementations[implNr].ActionParameters;
            var paramSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implParams, modParams).Trim();
            var paramSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implParams, modParams).Trim();
            var paramSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, implParams, modParams).Trim();
            var paramReportErrorAs = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implParams, modParams, false, "false").Trim());
            // Only the value "initial", in any letter case, changes the comparison target; every
            // other value, including an empty one, compares with the last unit.
            var paramCompareWith = Extension.GetParamResolved(P_COMPARE_WITH, implParams, modParams).Trim();

            // Set default values
            Extension.SetVariable(paramSaveSuccessTo, true);
            Extension.SetVariable(paramSaveErrorTo, string.Empty);
            Extension.SetVariable(paramSaveResultTo, string.Empty);

            // "initial" picks the first entry of GetSubmissionUnits() and anything else picks the
            // last, so the result depends on the order that call returns.
            var compareWithInitial = paramCompareWith.Equals("initial", StringComparison.InvariantCultureIgnoreCase);
            try {
                var xResult = new XElement("items");

                var lifecycleCollection = _submissionCache.GetSubmissionUnits();
                var compareSubmissionUnit = compareWithInitial ? lifecycleCollection.FirstOrDefault() : lifecycleCollection.LastOrDefault();
                // With no cached units the method returns early: success stays true and the result
                // variable keeps its empty default, because the XML is never written.
                if (compareSubmissionUnit == null) {
                    return;
                }

                // Collect all target findings and log them
                var findings = new List<string> {
                    CompareAndReportValueDifference("submission.id.item@root", compareSubmissionUnit.SubmissionIdRoot, _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, ref xResult),
                    CompareAndReportValueDifference("submission.id.item@extension", compareSubmissionUnit.SubmissionIdExtension, _submissionCache.CurrentSubmissionUnit.SubmissionIdExtension, ref xResult),
                    CompareAndReportValueDifference("submission.code@code", compareSubmissionUnit.SubmissionCode, _submissionCache.CurrentSubmissionUnit.SubmissionCode, ref xResult),
                    CompareAndReportValueDifference("application.code@codeSystem", compareSubmissionUnit.ApplicationCodeSystem, _submissionCache.CurrentSubmissionUnit.ApplicationCodeSystem, ref xResult)
                };

                // A null entry means the value did not change; the helper has already added an XML
                // item for each non-null entry, so only the reporting is left here.
                foreach (var finding in findings.Where(finding => finding != null)) {
                    Extension.Finding(rule,
                        implNr, paramSaveSuccessTo, paramReportErrorAs,
                        I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed"), false,
                        finding);
                }

                if (!string.IsNullOrEmpty(paramSaveResultTo)) {
                    Extension.SetVariable(paramSaveResultTo, paramSaveResultTo + "_");
                    Extension.SetVariable(paramSaveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex) {
                Extension.HandleError(rule, implNr, paramSaveSuccessTo, paramSaveErrorTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_error"), ex);
            }
        }

        /// <summary>
        /// Compares with string ==, which is ordinal: two nulls count as equal, but null against ""
        /// or a change in letter case counts as a difference. On a difference it appends an item
        /// with target_id "name|old|new" and code change_in_lifecycle, and returns the localized
        /// finding text.
        /// </summary>
        private static string CompareAndReportValueDifference(string name, string oldValue, string newValue, ref XElement xResult) {
            if (oldValue == newValue) {
                return null;
            }

            xResult.Add(
                new XElement(
                    "item",
                    new XAttribute("target_id", $"{name}|{oldValue}|{newValue}"),
                    new XAttribute("error_code", "change_in_lifecycle")));

            var findingEntry = I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed_finding", name,
                oldValue,
                newValue);

            return findingEntry;
        }

        #endregion

        #region Check #18.a|b. Check for obsolete context of uses replacement

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{8C325323-D0E2-4044-9DD3-F7DED7D5AF31}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check for obsolete Context of Use replacements",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
        )]
        public void CheckObsoleteContextOfUseReplacements(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
            var implNr = Extension.GetActionParamsIndex(rule, modParams);
            var implParams = rule.Implementations[implNr].ActionParameters;
            var paramSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implParams, modParams).Trim();
            var paramSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implParams, modParams).Trim();
            var paramSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, implParams, modParams).Trim();
            var paramReportErrorAs = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implParams, modParams, false, "false").Trim());

            // Set default values
            Extension.SetVariable(paramSaveSuccessTo, true);
            Extension.SetVariable(paramSaveErrorTo, string.Empty);
            Extension.SetVariable(paramSaveResultTo, string.Empty);

            try {
                // Problems from cases a and b of both branches below are gathered into this one
                // element.
                var xResult = new XElement("items");

                // Check cou suspensions
                var currentCous = _submissionCache
                    .GetContextOfUses()
                    .Where(c => !string.IsNullOrEmpty(c.IdExtension) || c.Replaces.Any(r => !string.IsNullOrEmpty(r.ReplaceIdExtension)))
                    .ToArray();
                // Holds all cached leaves; case a later keeps only those whose Operation is
                // "delete", and case b only "replace" or "append", ignoring case. currentCous,
                // just above, holds every cached context of use that has an IdExtension or a
                // replace entry with a ReplaceIdExtension.
                var leafs = _submissionCache.GetLeafs();
                // Decides per pair whether replacements are traced through leaves, when this is
                // allowed and an extension is present, or through the cached contexts of use by
                // IdRoot.
                var isForwardCompatibilityAllowed = _submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);
                // Each context of use of the current unit yields (extension, root) pairs from its
                // Replaces entries. A context whose StatusCode equals COU_STATUS_SUSPENDED by
                // default Equals, which is case-sensitive, also adds its own IdExtension and
                // IdRoot as a pair.
                foreach (var currentCou in _submissionCache.CurrentSubmissionUnit.ContextOfUses) {
                    // Collect a list of candidate uuids, where each might result in problems
                    var relatedNodes = currentCou.Replaces.Select(contextOfUseReplace => (ReplaceIdExtension: contextOfUseReplace.ReplaceIdExtension, ReplaceIdRoot: contextOfUseReplace.ReplaceIdRoot)).ToList();

                    // Check if the current context of use is already suspended
                    if (currentCou.StatusCode?.Equals(COU_STATUS_SUSPENDED) ?? false) {
                        // Handling for obsolete/already suspended replacements with scheme a|b
                        // Add the current context of use as a special value
                        relatedNodes.Add((currentCou.IdExtension, currentCou.IdRoot));
                    }

                    // Every pair is checked on its own, so one context of use can produce several
                    // findings.
                    foreach (var relatedNode in relatedNodes) {
                        // Item1 and Item2 are the ReplaceIdExtension and ReplaceIdRoot of a
                        // Replaces entry, or the context's own IdExtension and IdRoot for the
                        // added self entry.
                        var currentIdExtension = relatedNode.Item1;
                        var referencedIdRoot = relatedNode.Item2;

                        // Check if there is a replacement, which is defined by a leaf from another submission unit for forward compatible eCTD versions.
                        if (isForwardCompatibilityAllowed && !string.IsNullOrEmpty(currentIdExtension)) {
                            // When no leaf is found for the extension, the pair is skipped
                            // entirely, and the IdRoot-based branch below is not tried for it.
                            if (!IsReferencedLeafFound(currentIdExtension, out var referencedLeaf)) {
                                continue;
                            }

                            // Case a - XML leaf deletion was used to identify replaced leaf, which is an obsolete scheme in highter eCTD versions
                            if (IsLeafAlreadyModified(referencedLeaf, currentCous.Where(c =>
                                    !string.IsNullOrEmpty(c.IdExtension) && (c.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(),
                                    leafs.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false).ToArray(), out var contextOfUseModifiedByLeaf,
                                    out var oidModifiedByLeaf, true)) {
                                // IsLeafAlreadyModified was given suspended contexts that have an
                                // IdExtension, leaves with operation delete, and true as the last
                                // argument. On a match it supplies the modifying context and OID
                                // for a related_leaf_is_deleted item: "ext|oid|application
                                // id|sequence".
                                xResult.Add(
                                    new XElement(
                                        "item",
                                        new XAttribute("target_id", $"{currentIdExtension}|{oidModifiedByLeaf}|{_submissionCacheConfiguration.GetApplicationIdentifier(contextOfUseModifiedByLeaf)}|{contextOfUseModifiedByLeaf.SequenceNumber}"),
                                        new XAttribute("error_code", "related_leaf_is_deleted")));

                                // The application identifier comes from the configuration for the
                                // context of use that modified the leaf, and is computed again for
                                // the finding text.
                                var findingEntry = I18N.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement_finding", currentIdExtension, oidModifiedByLeaf,
                                    _submissionCacheConfiguration.GetApplicationIdentifier(contextOfUseModifiedByLeaf), contextOfUseModifiedByLeaf.SequenceNumber);
                                Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement"), false, findingEntry);
                            }
                            // Case b - XML leaf replacement was used to identify replaced leaf, which is an obsolete scheme in highter eCTD versions
                            else if (IsLeafAlreadyModified(referencedLeaf, 
                                         currentCous.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(), 
                                         leafs.Where(l => (l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) ?? false) || (l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), out contextOfUseModifiedByLeaf, out oidModifiedByLeaf, false)) {
                                // Tried only when case a did not match, so a pair gives at most
                                // one leaf-based finding. Candidates are contexts with a replace
                                // entry that has a ReplaceIdExtension, and leaves with operation
                                // replace or append, with false as the last argument.
                                xResult.Add(
                                    new XElement(
                                        "item",
                                        new XAttribute("target_id", $"{currentIdExtension}|{oidModifiedByLeaf}|{_submissionCacheConfiguration.GetApplicationIdentifier(contextOfUseModifiedByLeaf)}|{contextOfUseModifiedByLeaf.SequenceNumber}"),
                                        new XAttribute("error_code", "related_leaf_already_replaced")));

                                var findingEntry = I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement_finding", currentIdExtension, oidModifiedByLeaf, _submissionCacheConfiguration.GetApplicationIdentifier(contextOfUseModifiedByLeaf),
                                    contextOfUseModifiedByLeaf.SequenceNumber);
                                // Uses the same pattern as case a but with the
                                // related_leaf_already_replaced code and its own message keys.
                                Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement"), false,
                                    findingEntry);
                            }
                        }
                        else {
                            // Check cou replacements
                            var context = _submissionCache.GetContextOfUse(referencedIdRoot);
                            // A root with no cached context of use produces no finding.
                            if (context != null) {
                                // Case a - Context of use has suspended status code
                                if (context.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) ?? false) {
                                    // Get the submission unit of the referenced context of use
                                    var suReferencedByCou = _submissionCache.GetSubmissionUnit(context.SubmissionUnitIdFk);

                                    // This suspended test ignores letter case. The item names the
                                    // root and the application identifier and sequence number of
                                    // the unit that owns the suspended context, with code
                                    // related_cou_already_suspended.
                                    xResult.Add(
                                        new XElement(
                                            "item",
                                            new XAttribute("target_id", $"{referencedIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(suReferencedByCou)}|{suReferencedByCou.SequenceNumber}"),
                                            new XAttribute("error_code", "related_cou_already_suspended")));
                                    
                                    // suReferencedByCou is dereferenced without a null test, so
                                    // the lookup through SubmissionUnitIdFk must return a unit.
                                    var findingEntry = I18N.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement_finding", referencedIdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(suReferencedByCou),
                                        suReferencedByCou.SequenceNumber);
                                    Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs,
                                        I18N.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement"), false, findingEntry);
                                }
                                else {
                                    // Case b - Context of use is already referenced by another context of use
                                   var alreadyReferencedContextOfUse = _submissionCache.GetContextOfUseReplacement(context.IdRoot);
                                   // Reached only when the referenced context is not suspended. A
                                   // non-null result from GetContextOfUseReplacement is a context
                                   // that already replaces this root, and it is reported as
                                   // related_cou_already_replaced.
                                   if (alreadyReferencedContextOfUse != null) {
                                       // Get the submission unit of the already referenced context of use
                                       var suAlreadyReferencedByCou = _submissionCache.GetSubmissionUnit(alreadyReferencedContextOfUse.SubmissionUnitIdFk);

                                       // target_id is "replaced root|replacing root|application
                                       // id|sequence". The last two come from the submission unit
                                       // that owns the replacing context.
                                       xResult.Add(
                                           new XElement(
                                               "item",
                                               new XAttribute("target_id", $"{referencedIdRoot}|{alreadyReferencedContextOfUse.IdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(suAlreadyReferencedByCou)}|{suAlreadyReferencedByCou.SequenceNumber}"),
                                               new XAttribute("error_code", "related_cou_already_replaced")));
                                       

                                       var findingEntry = I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement_finding", referencedIdRoot, alreadyReferencedContextOfUse.IdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(suAlreadyReferencedByCou), suAlreadyReferencedByCou.SequenceNumber);
                                       Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs,
                                           I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement"), false, findingEntry);
                                   }
                                }
                            }
                        }
                    }
                }

                // Uses the same two-variable storage as the other checks, so the named variable
                // holds the name of the variable that carries the XML.
                if (!string.IsNullOrEmpty(paramSaveResultTo)) {
                    Extension.SetVariable(paramSaveResultTo, paramSaveResultTo + "_");
                    Extension.SetVariable(paramSaveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex) {
                // An exception stops the remaining pairs, and the items gathered so far are not
                // written.
                Extension.HandleError(rule, implNr, paramSaveSuccessTo, paramSaveErrorTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_obsolete_cou_replacement_error"), ex);
            }
        }

        #endregion

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{03CA3994-C5BC-4F5B-BF2E-8C7E8770B2CD}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check if any replaced Context of Uses is defined in the same submission unit",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
        )]
        public void CheckExistenceOfReplacedContextOfUses(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
            var implNr = Extension.GetActionParamsIndex(rule, modParams);
            var implParams = rule.Implementations[implNr].ActionParameters;
            var paramSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implParams, modParams).Trim();
            var paramSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implParams, modParams).Trim();
            var paramSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, implParams, modParams).Trim();
            var paramReportErrorAs = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implParams, modParams, false, "false").Trim());

// Set default values
            Extension.SetVariable(paramSaveSuccessTo, true);
            Extension.SetVariable(paramSaveErrorTo, string.Empty);
            Extension.SetVariable(paramSaveResultTo, string.Empty);
            try {
                // Gathers one item for each replace entry that points back into the current
                // submission unit.
                var xResult = new XElement("items");

            // Collects the IdRoots defined by the current unit, leaving out LEAF_REFERENCE_OID, so
            // a replace entry pointing to that root is never reported.
            var definedContextOfUseIdRoots = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => cou.IdRoot != LEAF_REFERENCE_OID).Select(cou => cou.IdRoot).ToArray();
                // Every context of use is scanned here, including ones with LEAF_REFERENCE_OID.
                // Example: if context A defines R1 and context B replaces R1 in the same unit, one
                // item with target_id "R1" is added.
                foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses) {
                    foreach (var cou in contextOfUse.Replaces) {
                        // Contains does a linear search of the array. An entry is reported once
                        // for each replace entry that hits it, so duplicate replace entries give
                        // duplicate items.
                        if (definedContextOfUseIdRoots.Contains(cou.ReplaceIdRoot)) {
                            xResult.Add(
                                new XElement(
                                    "item",
                                    new XAttribute("target_id", cou.ReplaceIdRoot),
                                    new XAttribute("error_code", "replaced_cou_same_submission_unit")));

                            // The finding detail is the bare ReplaceIdRoot rather than a wrapped
                            // localized string like the other checks use.
                            Extension.Finding(rule, implNr, paramSaveSuccessTo, paramReportErrorAs, 
                                I18N.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_same_submission_unit"), false,
                                cou.ReplaceIdRoot);
                        }
                    }
                }

                // Writes the XML in the same way as the other checks, and only when a result
                // variable name was given.
                if (!string.IsNullOrEmpty(paramSaveResultTo)) {
                    Extension.SetVariable(paramSaveResultTo, paramSaveResultTo + "_");
                    Extension.SetVariable(paramSaveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex) {
                // Any exception is passed to HandleError with this check's own message key.
                Extension.HandleError(rule, implNr, paramSaveSuccessTo, paramSaveErrorTo, paramReportErrorAs, I18N.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_error"), ex);
            }
        }
    }
}
