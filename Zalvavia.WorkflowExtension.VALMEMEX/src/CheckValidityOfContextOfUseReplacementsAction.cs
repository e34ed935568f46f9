/*
 * Checks the Context of Use entries of the current submission unit, mainly their replace links,
 * and writes what it finds as an XML error report into workflow variables. Execute reads its
 * settings from the action parameters, sets success to true at the start, then walks every CoU and
 * checks its update or suspend target, its suspended leaf and each of its replace entries against
 * the submission cache. A replace entry with an id extension is checked against a legacy leaf's
 * section and keyword groups. A replace entry with an id root is checked against the replaced
 * CoU's section and keywords. Each CoU's findings collect in a cou element that joins the items
 * root only when it is not empty, and any finding sets the success variable to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    /// <summary>
    /// Workflow action exposed to the engine through IWorkflowExtensionAction; the injected
    /// services sit in read-only fields and all working data lives in locals of Execute, so a run
    /// leaves no state on the instance.
    /// </summary>
    public class CheckValidityOfContextOfUseReplacementsAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Names of the eight parameters Execute reads; each is read with a default, so a workflow
        /// may leave any of them out.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "check_legacy_references",
            "save_success_to",
            "save_error_to",
            "save_result_to",
            "report_error",
            "fc_context_group_concatenator",
            "fc_ignore_context_groups",
            "case_insensitive_fc_keyword_check"
        };

        /// <summary>
        /// Supplies variable storage, boolean parsing, localization and the shared error handler.
        /// </summary>
        private readonly IWorkflowEngine _engine;
        /// <summary>
        /// Turns controlled-vocabulary codes into descriptions and looks up predefined keywords by
        /// OID and code.
        /// </summary>
        private readonly ICvMappingManager _cvMappingManager;
        /// <summary>
        /// Decides for the current submission unit whether replace entries with an id extension go
        /// through the legacy leaf checks.
        /// </summary>
        private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
        /// <summary>
        /// Holds the submission unit under test and answers lookups for earlier CoUs, leaves and
        /// keywords.
        /// </summary>
        private readonly ISubmissionCache _submissionCache;

        public CheckValidityOfContextOfUseReplacementsAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCacheConfiguration submissionCacheConfiguration,
            ISubmissionCache submissionCache)
        {
            _engine = engine;
            _cvMappingManager = cvMappingManager;
            _submissionCacheConfiguration = submissionCacheConfiguration;
            _submissionCache = submissionCache;
        }

        /// <summary>
        /// The id is the name of the ActionIds member, so renaming that member changes the id that
        /// workflows refer to.
        /// </summary>
        public string Id => ActionIds.CheckValidityOfContextOfUseReplacements.ToString();

        /// <summary>
        /// Category, subject, name and license key are fixed strings the engine uses to list and
        /// license the action.
        /// </summary>
        public string Category => "VALMEMEX (eCTD 4.0)";

        public string Subject => "General";

        public string Name => "Check if all Context of Use replacements are valid";

        public string LicenseKey => "eCTD";

        /// <summary>
        /// Runs the whole check in one pass: it reads the parameters, resets the output variables,
        /// collects errors for each CoU and finally stores the success flag and the XML report.
        /// Exceptions are routed to the engine's error handler.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // read parameters
            var checkLegacyReferences = _engine.BoolFromString(parameters.GetParameterResolved("check_legacy_references", false, "false").Trim());
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
            // Receives the serialized report; when left empty, no report is stored.
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
            var fcContextGroupConcatenator = parameters.GetParameterResolved("fc_context_group_concatenator", false, string.Empty).Trim();
            // When true, leaf keywords of the context group type are not required to match, and
            // matching is told to ignore context groups.
            var fnIgnoreContextGroups = _engine.BoolFromString(parameters.GetParameterResolved("fc_ignore_context_groups", false, "false").Trim());
            var caseInsensitiveFcKeywordCheck = parameters.GetParameterResolved("case_insensitive_fc_keyword_check", false, string.Empty).Trim();
            // Comma-separated list of keyword types; empty entries are dropped and each entry is
            // trimmed, so "a, ,b" yields the two types a and b.
            var keywordTypesToIgnoreCaseSensitivity = caseInsensitiveFcKeywordCheck.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // in Study Tagging contextGroupValue is typically translated from settings parameters and can be empty string, because $_ is not required as concatenator
            if (string.IsNullOrEmpty(fcContextGroupConcatenator))
            {
                // The same token is replaced in leaf keyword values when display name mismatches
                // are reported, so with this default those values appear unchanged.
                fcContextGroupConcatenator = "$_";
            }

            // Success starts as true and is only set to false once errors are found. The error and
            // result variables are emptied so that values from an earlier run are not left behind.
            _engine.SetVariable(saveSuccessTo, true);
            _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

            try
            {
                // Root element of the report; each CoU with findings adds one cou child.
                var errors = new XElement("items");

                // Computed once per run. When false, every replace entry goes to the id root
                // branch, even one that has an id extension.
                var allowForwardCompatibilityCheck = _submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);

                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Collects this CoU's errors under its id root and section code; empty values
                    // become empty attributes.
                    var couError = new XElement("cou",
                        new XAttribute("id", cou.IdRoot ?? string.Empty),
                        new XAttribute("section", cou.Code ?? string.Empty));

                    // A CoU without an id extension refers to its target by id root alone, and
                    // only update or suspend operations need that target to exist.
                    if (string.IsNullOrEmpty(cou.IdExtension))
                    {
                        if (cou.IsUpdate || cou.IsSuspended)
                        {
                            if (cou.IdRoot == null)
                            {
                                // An update or suspend CoU with no id root is skipped entirely, so
                                // its replace entries are never checked and nothing is reported
                                // for it.
                                continue;
                            }

                            // The context of use to update/revise or suspend needs to exist.
                            if (_submissionCache.GetContextOfUse(cou.IdRoot, false) == null)
                            {
                                // The error code tells an update with a missing target apart from
                                // a suspension with a missing target.
                                if (cou.IsUpdate)
                                {
                                    couError.Add(new XElement("error", new XAttribute("code", "cou_update_not_found")));
                                }
                                else
                                {
                                    couError.Add(new XElement("error", new XAttribute("code", "cou_suspend_not_found")));
                                }
                            }
                        }
                    }
                    else
                    {
                        // check that related leaf for suspension exists
                        if (cou.IsSuspended && !_submissionCache.IsReferencedLeafFound(cou.IdExtension, out _))
                        {
                            // The id of the missing leaf is stored as the element's text.
                            couError.Add(new XElement("error", new XAttribute("code", "leaf_suspend_not_found"), cou.IdExtension));
                        }
                    }

                    foreach (var couReplace in cou.Replaces)
                    {
                        // An id extension points at a legacy leaf; this path is taken only when
                        // forward compatibility is allowed for the unit.
                        if (allowForwardCompatibilityCheck && !string.IsNullOrEmpty(couReplace.ReplaceIdExtension))
                        {
                            // With legacy checks off, an extension-based replace is accepted
                            // without any check, and the id root branch below is not tried either.
                            if (checkLegacyReferences)
                            {
                                // check that related leaf for replacement exists
                                if (!_submissionCache.IsReferencedLeafFound(couReplace.ReplaceIdExtension, out var leaf))
                                {
                                    // Nothing more can be compared without the leaf, so section
                                    // and keyword checks are skipped.
                                    couError.Add(new XElement("error", new XAttribute("code", "related_leaf_not_found"), couReplace.ReplaceIdExtension));
                                }
                                else if (cou.Code != leaf.Section)
                                {
                                    // Reports the old leaf id and, as text, the leaf section that
                                    // differs from the CoU code.
                                    couError.Add(new XElement("error", new XAttribute("code", "related_leaf_code_mismatch"), new XAttribute("old", leaf.LeafId ?? string.Empty), leaf.Section));
                                }
                                else
                                {
                                    // check that all keywords of the related old leaf match the keywords of the new CoU
                                    XElement leafKeywordError = null, missingLeafKeywordError = null, displayNameLeafKeywordError = null, unexpectedCouKeywordError = null;

                                    // the keyword types form a group (new LeafEntity defines predefined leaf keywords by default)
                                    // if any of keywords in the group matches one of keywords in the current WorkflowAction, then keyword check can be marked as passed
                                    foreach (var keywords in leaf.KeywordGroups.Values)
                                    {
                                        // All four elements are rebuilt for every group, so after
                                        // the loop they hold only the findings of the last group
                                        // examined.
                                        leafKeywordError = new XElement("error", new XAttribute("code", "related_leaf_keyword_missing"), new XAttribute("old", leaf.LeafId ?? string.Empty));
                                        missingLeafKeywordError = new XElement("error", new XAttribute("code", "related_leaf_keyword_mismatch"), new XAttribute("old", leaf.LeafId ?? string.Empty));
                                        // Entries show the leaf value with every "$_" replaced by
                                        // the configured concatenator, so with ";" a stored value
                                        // "A$_B" is reported as "A;B", next to the display name of
                                        // the CoU keyword.
                                        displayNameLeafKeywordError = new XElement("error", new XAttribute("code", "related_leaf_display_name_mismatch"), new XAttribute("old", leaf.LeafId ?? string.Empty));
                                        unexpectedCouKeywordError = new XElement("error", new XAttribute("code", "related_leaf_keyword_unexpected"), new XAttribute("old", leaf.LeafId ?? string.Empty));
                                        foreach (var leafKeyword in keywords)
                                        {
                                            // With fc_ignore_context_groups on, leaf keywords of
                                            // type ich_keyword_type_11 are not checked against the
                                            // CoU.
                                            if (!(fnIgnoreContextGroups && leafKeyword.KeywordType == "ich_keyword_type_11"))
                                            {
                                                var hasKeywordType = false;
                                                // Only the first CoU keyword that matches decides
                                                // the outcome for this leaf keyword, because of the
                                                // break below.
                                                foreach (var couKeyword in cou.Keywords)
                                                {
                                                    // The match test gets the ignore flag, the
                                                    // case-insensitive keyword types and the
                                                    // concatenator, and reports through keyTypeEquals
                                                    // and keyTypeIgnoreDisplayName how close the match
                                                    // was.
                                                    if (!WorkflowExtensionVALMEMEX.IsLeafKeywordMatchingKeyword(_submissionCache, _cvMappingManager, leafKeyword, couKeyword, out var keyTypeEquals, out var keyTypeIgnoreDisplayName, fnIgnoreContextGroups, keywordTypesToIgnoreCaseSensitivity,
                                                            fcContextGroupConcatenator))
                                                    {
                                                        continue;
                                                    }

                                                    hasKeywordType = true;
                                                    // A match whose keyTypeEquals is false is listed
                                                    // with the description of the leaf keyword's Type as
                                                    // old and of the CoU keyword's Code as new.
                                                    if (!keyTypeEquals)
                                                    {
                                                        missingLeafKeywordError.Add(new XElement("keyword",
                                                            new XAttribute("type", WorkflowExtensionVALMEMEX.GetLeafKeywordTypeDescription(_cvMappingManager, leafKeyword)),
                                                            new XAttribute("old", _cvMappingManager.CvLookup.GetDescriptionFromCode(leafKeyword.Type ?? string.Empty)),
                                                            new XAttribute("new", _cvMappingManager.CvLookup.GetDescriptionFromCode(couKeyword.Code))));
                                                    }
                                                    else if (keyTypeIgnoreDisplayName)
                                                    {
                                                        // if the keys are equal and the display name can be ignored, it is a positive match
                                                    }
                                                    else
                                                    {
                                                        // keep track of context mismatch to report later more specific
                                                        displayNameLeafKeywordError.Add(new XElement("keyword",
                                                            new XAttribute("type", WorkflowExtensionVALMEMEX.GetLeafKeywordTypeDescription(_cvMappingManager, leafKeyword)),
                                                            new XAttribute("old", leafKeyword.Value?.Replace("$_", fcContextGroupConcatenator) ?? string.Empty),
                                                            new XAttribute("new", _submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code)?.ValueDisplayNameValue)));
                                                    }

                                                    // Leaving at the first match means a leaf keyword
                                                    // adds at most one entry across the mismatch and
                                                    // display name elements.
                                                    break;
                                                }

                                                // check if we found any type matching keyword
                                                if (!hasKeywordType)
                                                {
                                                    // No CoU keyword matched this leaf keyword at all,
                                                    // so only its type description is reported.
                                                    leafKeywordError.Add(
                                                        new XElement("keyword", new XAttribute("type", WorkflowExtensionVALMEMEX.GetLeafKeywordTypeDescription(_cvMappingManager, leafKeyword))));
                                                }
                                            }
                                        }

                                        // report all keyword types in the CoU that are not present in the related leaf
                                        foreach (var newCoUKeyword in cou.Keywords.Where(couKeyword => !keywords.Any(leafKeyword => WorkflowExtensionVALMEMEX.IsLeafKeywordMatchingKeyword(_submissionCache, _cvMappingManager, leafKeyword, couKeyword, out _, out _,
                                                     true, keywordTypesToIgnoreCaseSensitivity, "$_"))))
                                        {
                                            // A CoU keyword is listed when no keyword in the group
                                            // matches it; this test always ignores context groups
                                            // and uses "$_" as concatenator, whatever the
                                            // parameters say.
                                            unexpectedCouKeywordError.Add(new XElement("keyword",
                                                new XAttribute("type", WorkflowExtensionVALMEMEX.GetKeywordTypeShortName(_submissionCache, _cvMappingManager, newCoUKeyword, out _))));
                                        }

                                        // A group with no findings passes the whole leaf check, so
                                        // the loop stops and the empty elements below add nothing;
                                        // otherwise the next group is tried.
                                        if (!leafKeywordError.HasElements && !missingLeafKeywordError.HasElements && !displayNameLeafKeywordError.HasElements && !unexpectedCouKeywordError.HasElements)
                                        {
                                            break;
                                        }
                                    }

                                    // The elements are still null when the leaf has no keyword
                                    // groups, which the null-conditional tests allow for;
                                    // otherwise they hold the findings of the last group.
                                    if (leafKeywordError?.HasElements == true)
                                    {
                                        couError.Add(leafKeywordError);
                                    }

                                    if (missingLeafKeywordError?.HasElements == true)
                                    {
                                        couError.Add(missingLeafKeywordError);
                                    }

                                    if (displayNameLeafKeywordError?.HasElements == true)
                                    {
                                        couError.Add(displayNameLeafKeywordError);
                                    }

                                    if (unexpectedCouKeywordError?.HasElements == true)
                                    {
                                        couError.Add(unexpectedCouKeywordError);
                                    }
                                }
                            }
                        }
                        else if (couReplace.ReplaceIdRoot != null)
                        {
                            // check that related new CoU exists
                            var relatedNewContextOfUse = _submissionCache.GetContextOfUse(couReplace.ReplaceIdRoot, false);

                            // An id root that the cache cannot resolve may still name a CoU of
                            // this same submission unit.
                            if (relatedNewContextOfUse == null)
                            {
                                // The id root is compared ignoring case, and a CoU in the unit
                                // whose IdRoot is null also counts as a match because of the ??
                                // true.
                                if (!_submissionCache.CurrentSubmissionUnit.ContextOfUses.Any(c => c.IdRoot?.Equals(couReplace.ReplaceIdRoot, StringComparison.InvariantCultureIgnoreCase) ?? true))
                                {
                                    couError.Add(new XElement("error", new XAttribute("code", "related_cou_not_found"), couReplace.ReplaceIdRoot));
                                }
                            }
                            else
                            {
                                // check that section codes match
                                if (cou.Code != relatedNewContextOfUse.Code)
                                {
                                    // Reports the replaced CoU's id root and, as text, its section
                                    // code.
                                    couError.Add(new XElement("error", new XAttribute("code", "related_cou_code_mismatch"), new XAttribute("old", relatedNewContextOfUse.IdRoot ?? string.Empty), relatedNewContextOfUse.Code));
                                }

                                // CheckIfSenderDefined is called on each keyword before the
                                // filters below read IsPreDefined and CodeSystem.
                                relatedNewContextOfUse.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                                // Keywords of the replaced CoU count only when they have a code
                                // system and still resolve: predefined ones in the CV lookup, all
                                // others through the submission cache.
                                var replacedCoUKeywords = relatedNewContextOfUse.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem) &&
                                                                                                      !(k.IsPreDefined
                                                                                                          ? _cvMappingManager.CvLookup.GetByOidAndCode(k.CodeSystem, k.Code) == null
                                                                                                          : _submissionCache.GetKeyword(k.CodeSystem, k.Code) == null)).ToList();

                                cou.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                                // Here new keywords only need a code system; unresolved keywords
                                // that are not predefined are removed by the loop below.
                                var newCoUKeywords = cou.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem)).ToList();

                                // check if CoU keyword types are included in the related CoU
                                var relatedCouHasMissingKeywordsError = new XElement("error", new XAttribute("code", "related_cou_missing_unknown_code_system"), new XAttribute("old", relatedNewContextOfUse.IdRoot ?? string.Empty));
                                // check codes which cannot be resolved by this submission unit or database
                                foreach (var key in cou.Keywords.Where(k => string.IsNullOrEmpty(k.CodeSystem)))
                                {
                                    // Without a code system a keyword cannot be compared by type,
                                    // so it is reported by its code.
                                    relatedCouHasMissingKeywordsError.Add(new XElement("keyword", new XAttribute("code", key.Code)));
                                }

                                // The Where enumerates the list that existed when the loop began,
                                // so reassigning newCoUKeywords inside the loop does not change
                                // which keywords are visited.
                                foreach (var newKeyword in newCoUKeywords.Where(k => !k.IsPreDefined))
                                {
                                    if (_submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(newKeyword.CodeSystem, newKeyword.Code) != null)
                                    {
                                        continue;
                                    }

                                    // Besides being reported, the keyword is removed from
                                    // newCoUKeywords, so it does not also appear as unexpected or
                                    // mismatched in the comparisons that follow.
                                    relatedCouHasMissingKeywordsError.Add(new XElement("keyword", new XAttribute("code", newKeyword.Code)));

                                    // remove the keyword so that we don't have too many error messages
                                    newCoUKeywords = newCoUKeywords.Where(k => k.CodeSystem != newKeyword.CodeSystem || k.Code != newKeyword.Code).ToList();
                                }

                                if (relatedCouHasMissingKeywordsError.HasElements)
                                {
                                    couError.Add(relatedCouHasMissingKeywordsError);
                                }

                                // check if keyword types of the related CoU are missing in this CoU
                                var missingKeywordInRelatedCouError = new XElement("error", new XAttribute("code", "related_cou_keyword_missing"), new XAttribute("old", relatedNewContextOfUse.IdRoot ?? string.Empty));
                                // Except yields the distinct keywords of the replaced CoU that
                                // have no counterpart among the new ones under
                                // ContextOfUseKeywordCodeSystemEqualityComparer.
                                foreach (var missingKeyword in replacedCoUKeywords.Except(newCoUKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                {
                                    missingKeywordInRelatedCouError.Add(new XElement("keyword",
                                        new XAttribute("type", WorkflowExtensionVALMEMEX.GetKeywordTypeShortName(_submissionCache, _cvMappingManager, missingKeyword, out _))));
                                }

                                if (missingKeywordInRelatedCouError.HasElements)
                                {
                                    couError.Add(missingKeywordInRelatedCouError);
                                }

                                // check if this CoU has keyword types that were not in the related CoU
                                var unexpectedKeywordInRelatedCouError = new XElement("error", new XAttribute("code", "related_cou_keyword_unexpected"), new XAttribute("old", relatedNewContextOfUse.IdRoot ?? string.Empty));
                                // The reverse direction: distinct new keywords that have no
                                // counterpart in the replaced CoU under the same comparer.
                                foreach (var unexpectedKeyword in newCoUKeywords.Except(replacedCoUKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                {
                                    unexpectedKeywordInRelatedCouError.Add(new XElement("keyword",
                                        new XAttribute("type", WorkflowExtensionVALMEMEX.GetKeywordTypeShortName(_submissionCache, _cvMappingManager, unexpectedKeyword, out _))));
                                }

                                if (unexpectedKeywordInRelatedCouError.HasElements)
                                {
                                    couError.Add(unexpectedKeywordInRelatedCouError);
                                }

                                // check if unexpected codes are present
                                var keywordMismatchError = new XElement("error", new XAttribute("code", "related_cou_keyword_mismatch"), new XAttribute("old", relatedNewContextOfUse.IdRoot ?? string.Empty));
                                // Intersect keeps the keywords of the replaced CoU that have a
                                // counterpart under the comparer; those also found in the new list
                                // by default equality are accepted and the rest are reported.
                                foreach (var replacedCouKeyword in replacedCoUKeywords.Intersect(newCoUKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                {
                                    if (newCoUKeywords.Contains(replacedCouKeyword))
                                    {
                                        continue;
                                    }

                                    // The first new keyword for which CodeSystemEquals holds
                                    // supplies the new code shown next to the old one.
                                    var codeDiff = newCoUKeywords.FirstOrDefault(k => k.CodeSystemEquals(replacedCouKeyword));
                                    keywordMismatchError.Add(new XElement("keyword",
                                        new XAttribute("type", WorkflowExtensionVALMEMEX.GetKeywordTypeShortName(_submissionCache, _cvMappingManager, replacedCouKeyword, out _)),
                                        new XAttribute("old", replacedCouKeyword.Code),
                                        new XAttribute("new", codeDiff.Code)));
                                }

                                if (keywordMismatchError.HasElements)
                                {
                                    couError.Add(keywordMismatchError);
                                }
                            }
                        }
                    }

                    // CoUs without findings leave no trace in the report.
                    if (couError.HasElements)
                    {
                        errors.Add(couError);
                    }
                }

                // A single finding in any CoU is enough to set success to false.
                if (errors.HasElements)
                {
                    _engine.SetVariable(saveSuccessTo, false);
                }

                // The report is written whenever a target is named, so a run with no findings
                // stores an empty items element, "<items />".
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariableWithIndirection(saveResultTo, errors.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // An exception from any check goes to the engine's error handler together with the
                // success, error and report settings and a localized message key, and the result
                // variable keeps the empty value set at the start.
                _engine.HandleError(action,
                    saveSuccessTo, saveErrorTo, reportError,
                    string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_validity_of_cou_replacement_error"),
                    ex);
            }
        }
    }
}
