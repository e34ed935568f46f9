/*
 * Checks every context of use in the current submission unit, and each replacement it declares,
 * and collects any problems as an XML report. Rule parameters are resolved first and the output
 * variables are reset to a passing state. Each context of use then gets its suspend or update
 * reference checked against the submission cache. Each replacement is then compared either with a
 * legacy leaf (under forward compatibility) or with an earlier context of use, by section code and
 * keywords. Errors become children of a per-context "cou" element; a non-empty report clears the
 * success flag and is stored as a string in a derived variable.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;

namespace ZALVAVIA.eValidator
{
    // Defines the actions that can be used in the eview workflow system.
    public partial class eVExtension_VALMEMEX
    {
        #region Context of Use Functions

        /// <summary>
        /// Checks if all Context of Use to Suspend or to Replace are valid
        /// CoU to suspend: Id Root without extension
        /// CoU to replace: Id Root and Id Extension are filled
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="modParams">The modified params.</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{AAA0EAA0-C905-40BF-81AB-942936303181}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General",
            Check = "Check if all Context of Use replacements are valid", Parameters = P_CHECK_LEGACY_REFERENCES + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void CheckValidityOfContextOfUseReplacements(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The implementation index selects which of the rule's implementations supplies the
            // action parameters, and it is passed again to HandleError on failure.
            int implIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[implIndex].ActionParameters;

            // Both boolean switches fall back to "false" when unresolved, so legacy leaf
            // references are only checked and errors only reported when the workflow turns them
            // on.
            bool checkLegacyReferences = Misc.BoolFromString(Extension.GetParamResolved(P_CHECK_LEGACY_REFERENCES, parameters, modParams, false, "false").Trim());
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams, false, string.Empty).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams, false, string.Empty).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, string.Empty).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false").Trim());

            // The outputs are reset to a passing state before any check runs. Success is cleared
            // later only if the report gains an element, and the catch block can still overwrite
            // these values.
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                // Report root; each context of use that produces at least one error is added here
                // as a "cou" child.
                XElement root = new XElement("items");

                // Decided once per call: when true, a replacement with an Id extension is treated
                // as a reference to a legacy leaf rather than to another context of use.
                bool isForwardCompatibilityActive = _submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);

                foreach (ContextOfUse contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    #region Id root check

                    // The id and section attributes fall back to empty text so a null IdRoot or
                    // Code still yields a valid attribute.
                    XElement couNode = new XElement("cou", new XAttribute("id", contextOfUse.IdRoot ?? ""), new XAttribute("section", contextOfUse.Code ?? ""));

                    // Covers an update or suspension that names only a root Id. The else-if below
                    // is reached only for suspended entries whose IdExtension is filled, and it
                    // then targets a leaf instead.
                    if (string.IsNullOrEmpty(contextOfUse.IdExtension) && (contextOfUse.IsUpdate || contextOfUse.StatusCode?.Equals(COU_STATUS_SUSPENDED) == true))
                    {
                        // A null root skips the whole context of use, including its replacement
                        // checks below, and adds no report entry.
                        if (contextOfUse.IdRoot == null)
                            continue;

                        // A miss in the submission cache is reported with a code that depends on
                        // whether the entry is an update or a suspension.
                        ContextOfUse newsCou = _submissionCache.GetContextOfUse(contextOfUse.IdRoot, false);
                        if (newsCou == null)
                        {
                            if (contextOfUse.IsUpdate)
                                couNode.Add(new XElement("error", new XAttribute(P_CODE, "cou_update_not_found")));
                            else
                                couNode.Add(new XElement("error", new XAttribute(P_CODE, "cou_suspend_not_found")));
                        }

                    }

                    #endregion Id root check
                    #region Id extension check

                    else if (contextOfUse.StatusCode?.Equals(COU_STATUS_SUSPENDED) == true)
                    {
                        // The extension names a leaf to suspend. Only the error is needed here, so
                        // the found leaf is discarded.
                        if (!IsReferencedLeafFound(contextOfUse.IdExtension, out _))
                            couNode.Add(new XElement("error", new XAttribute(P_CODE, "leaf_suspend_not_found"), contextOfUse.IdExtension));
                    }

                    #endregion Id extension check

                    // Each replacement is checked on its own, and its errors accumulate on the
                    // same couNode. A continue inside this loop moves on to the next replacement,
                    // not the next context of use.
                    foreach (ContextOfUseReplace couReplace in contextOfUse.Replaces)
                    {
                        #region Forward compatible check

                        // With forward compatibility active and an extension present, the
                        // replacement points at a leaf. When checkLegacyReferences is off, nothing
                        // at all is checked for it, and the root check in the else-if is skipped
                        // too.
                        if (isForwardCompatibilityActive && !string.IsNullOrEmpty(couReplace.ReplaceIdExtension))
                        {
                            if (checkLegacyReferences)
                            {
                                // If the leaf cannot be found, the section and keyword checks
                                // below cannot run, so this replacement ends here.
                                if (!IsReferencedLeafFound(couReplace.ReplaceIdExtension, out var relatedLeaf))
                                {
                                    couNode.Add(new XElement("error", new XAttribute(P_CODE, "related_leaf_not_found"), couReplace.ReplaceIdExtension));
                                    continue;
                                }

                                // The new context of use must keep the leaf's section. On a
                                // mismatch the keyword comparison is skipped, since it would only
                                // add noise.
                                if (contextOfUse.Code != relatedLeaf.Section)
                                {
                                    couNode.Add(new XElement("error", new XAttribute(P_CODE, "related_leaf_code_mismatch"), 
                                        new XAttribute("old", relatedLeaf.LeafId), relatedLeaf.Section));
                                    continue;
                                }

                                // Three error collectors are built up front and added to the
                                // report only if they gain keyword children: leaf keywords with no
                                // counterpart, keyword codes not defined in the submission cache,
                                // and display names that differ.
                                var sectionKeywords = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_missing"), new XAttribute("old", relatedLeaf.LeafId));
                                var sectionKeywordMismatch = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_mismatch"), new XAttribute("old", relatedLeaf.LeafId));
                                var sectionKeywordValueMimatch = new XElement("error", new XAttribute(P_CODE, "related_leaf_display_name_mismatch"), new XAttribute("old", relatedLeaf.LeafId));

                                // For each leaf keyword, the first matching context-of-use keyword
                                // decides the outcome, because every branch below breaks after the
                                // first match.
                                foreach (LeafKeyword leafKeyword in relatedLeaf.Keywords)
                                {
                                    bool found = false;
                                    foreach (ContextOfUseKeyword couKeyword in contextOfUse.Keywords)
                                    {
                                        // A match yields two flags. The first tells whether the
                                        // keyword is defined in the submission cache; the second
                                        // tells whether its display name equals the leaf's value.
                                        if (IsLeafKeywordMatchingKeyword(leafKeyword, couKeyword, out var fromSubmissionCacheDefinedKeyword, out var displayNameMatching))
                                        {
                                            found = true;

                                            // A match whose keyword is not defined in the
                                            // submission cache is reported as a code mismatch, and
                                            // its display name is not compared.
                                            if (!fromSubmissionCacheDefinedKeyword)
                                            {
                                                sectionKeywordMismatch.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword)),
                                                    new XAttribute("old", GetDescriptionFromCode(leafKeyword.Type)), new XAttribute("new", GetDescriptionFromCode(couKeyword.Code))));
                                                break;
                                            }

                                            // If the display names differ, the new name is looked
                                            // up in the submission unit or database. It may be
                                            // null when that lookup finds nothing.
                                            if (displayNameMatching)
                                                break;
                                            else
                                            {
                                                sectionKeywordValueMimatch.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword)),
                                                    new XAttribute("old", leafKeyword.Value), new XAttribute("new", GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code)?.ValueDisplayNameValue)));
                                                break;
                                            }
                                        }
                                    }

                                    // No context-of-use keyword matched this leaf keyword, so the
                                    // leaf's keyword type is reported as missing from the
                                    // replacement.
                                    if (!found)
                                        sectionKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword))));
                                }

                                // Empty collectors are dropped, so only error types that actually
                                // have keywords appear in the report.
                                if (sectionKeywords.HasElements)
                                    couNode.Add(sectionKeywords);
                                if (sectionKeywordMismatch.HasElements)
                                    couNode.Add(sectionKeywordMismatch);
                                if (sectionKeywordValueMimatch.HasElements)
                                    couNode.Add(sectionKeywordValueMimatch);

                                // This is the reverse direction of the loop above: keywords that
                                // the new context of use carries but that match no keyword of the
                                // related leaf.
                                var unexpectedKeywords = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_unexpected"), new XAttribute("old", relatedLeaf.LeafId));
                                foreach (ContextOfUseKeyword newCoUKeyword in contextOfUse.Keywords)
                                {
                                    // The same matcher is reused, and both of its flags are
                                    // ignored; only whether any match exists counts.
                                    if (!relatedLeaf.Keywords.Any(leafKeyword => IsLeafKeywordMatchingKeyword(leafKeyword, newCoUKeyword, out _, out var _)))
                                    {
                                        unexpectedKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(newCoUKeyword, out var _))));
                                    }
                                }

                                if (unexpectedKeywords.HasElements)
                                    couNode.Add(unexpectedKeywords);
                            }
                        }

                        #endregion Forward compatible check
                        #region Replace ID Root check

                        else if (couReplace.ReplaceIdRoot != null)
                        {
                            // The replacement names an earlier context of use by its root Id,
                            // looked up in the submission cache.
                            ContextOfUse relatedCou = _submissionCache.GetContextOfUse(couReplace.ReplaceIdRoot, false);
                            if (relatedCou == null)
                            {
                                // If the cache has no match but the current unit declares a
                                // context of use with that root (ignoring case), no error is
                                // raised. In either case the comparison is skipped because there
                                // is nothing to compare against.
                                if (!_submissionCache.CurrentSubmissionUnit.ContextOfUses.Any(c => string.Equals(c.IdRoot, couReplace.ReplaceIdRoot, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    couNode.Add(new XElement("error", new XAttribute(P_CODE, "related_cou_not_found"), couReplace.ReplaceIdRoot));
                                }
                                continue;
                            }

                            // A section code mismatch is reported but does not stop the keyword
                            // checks that follow.
                            if (contextOfUse.Code != relatedCou.Code)
                            {
                                couNode.Add(new XElement("error", new XAttribute(P_CODE, "related_cou_code_mismatch"), 
                                    new XAttribute("old", relatedCou.IdRoot), relatedCou.Code));
                            }

                            // Ensure all keywords has the codesystem defined
                            relatedCou.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                            // kw keeps only the old keywords that can still be resolved:
                            // predefined ones through the controlled-vocabulary lookup, and
                            // sender-defined ones through the submission cache. Keywords without a
                            // code system are left out.
                            List<ContextOfUseKeyword> kw = relatedCou.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem) && 
                                ((k.IsPreDefined && _cvMappingManager.CvLookup.GetByOidAndCode(k.CodeSystem, k.Code) != null) || 
                                (!k.IsPreDefined && _submissionCache.GetKeyword(k.CodeSystem, k.Code) != null))).ToList();
                            contextOfUse.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                            // on is the new side's counterpart of kw. It starts as every keyword
                            // with a code system and is narrowed in the loop below.
                            var on = contextOfUse.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem)).ToList();

                            var missingKeywordValue = new XElement("error", new XAttribute(P_CODE, "related_cou_missing_unknown_code_system"), new XAttribute("old", relatedCou.IdRoot));
                            // New keywords without any code system cannot be resolved, so each is
                            // reported by its code under the missing or unknown code system error.
                            foreach (ContextOfUseKeyword newKeyword in contextOfUse.Keywords.Where(k=> string.IsNullOrEmpty(k.CodeSystem)))
                            {
                                missingKeywordValue.Add(new XElement("keyword", new XAttribute(P_CODE, newKeyword.Code)));
                            }
                            // A sender-defined keyword absent from both the submission unit and
                            // the database is reported here as well.
                            foreach (ContextOfUseKeyword newKeyword in on.Where(k => !k.IsPreDefined))
                            {
                                if (GetKeywordFromCurrentSubmissionUnitOrDatabase(newKeyword.CodeSystem, newKeyword.Code) == null)
                                {
                                    missingKeywordValue.Add(new XElement("keyword", new XAttribute(P_CODE, newKeyword.Code)));
                                    // Such a keyword is also removed from on, so it is not
                                    // reported again as unexpected. Reassigning on creates a new
                                    // list, so the ongoing loop keeps enumerating the earlier
                                    // list.
                                    on = on.Where(k => k.CodeSystem != newKeyword.CodeSystem || k.Code != newKeyword.Code).ToList();
                                }
                            }
                            if (missingKeywordValue.HasElements)
                                couNode.Add(missingKeywordValue);

                            var noLongerAvailable = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_missing"), new XAttribute("old", relatedCou.IdRoot));
                            // Set differences are taken under
                            // ContextOfUseKeywordCodeSystemEqualityComparer. For example, if kw
                            // holds X and Y and on holds Y and Z, with all three distinct under
                            // that comparer, X is reported here as no longer available, Z below as
                            // unexpected, and Y goes on to the display-name check.
                            foreach (var noLongerAvailableKeyword in kw.Except(on, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                            {
                                noLongerAvailable.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(noLongerAvailableKeyword, out var _))));
                            }
                            if (noLongerAvailable.HasElements)
                                couNode.Add(noLongerAvailable);

                            var unexpectedKeywords = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_unexpected"), new XAttribute("old", relatedCou.IdRoot));
                            // New keywords that have no counterpart among the old resolvable ones
                            // are reported as unexpected.
                            foreach (var unexpectedKeyword in on.Except(kw, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                            {
                                unexpectedKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(unexpectedKeyword, out var _))));
                            }
                            if (unexpectedKeywords.HasElements)
                                couNode.Add(unexpectedKeywords);

                            var differenceInDisplayName = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_mismatch"), new XAttribute("old", relatedCou.IdRoot));
                            // Intersect yields the old keywords from kw that have a counterpart in
                            // on under the comparer.
                            foreach (var keywordWithDifferentDisplayName in kw.Intersect(on, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                            {
                                // Contains uses the keyword type's default equality rather than
                                // the comparer. A keyword that matches under the comparer but not
                                // by default equality is treated as changed, and it is reported
                                // with the old and new codes.
                                if (!on.Contains(keywordWithDifferentDisplayName)) // different
                                {
                                    var newKeywordInformation = on.FirstOrDefault(k => k.CodeSystemEquals(keywordWithDifferentDisplayName));
                                    differenceInDisplayName.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(keywordWithDifferentDisplayName, out _)),
                                        new XAttribute("old", keywordWithDifferentDisplayName.Code), new XAttribute("new", newKeywordInformation.Code)));
                                }
                            }
                            if (differenceInDisplayName.HasElements)
                                couNode.Add(differenceInDisplayName);
                        }

                        #endregion Replace ID Root check
                    }
                    // A context of use is added to the report only if at least one check added an
                    // error to it.
                    if (couNode.HasElements)
                        root.Add(couNode);
                }

                // Set variable and value
                if (root.HasElements)
                    Extension.SetVariable(saveSuccessTo, false);
                // The report is stored only when a result variable is named.
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    // The result variable receives the name of a second variable, made by
                    // appending an underscore, and that second variable holds the unformatted XML
                    // string.
                    Extension.SetVariable(saveResultTo + "_", root.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Any exception during the checks goes to the shared error handler, which gets the
                // success and error variable names, the report flag and a localized message key.
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_validity_of_cou_replacement_error"), ex);
            }
        }

        #endregion Context of Use Functions
    }
}
