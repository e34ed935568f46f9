/*
 * Provides four workflow actions for eCTD 4.0 validation that the host finds through MEF
 * "MethodExport" exports: one stores the current submission unit through the submission cache, and
 * three check whether document, context-of-use and keyword identifiers are unique. Each action
 * first picks the rule implementation index and resolves its parameters against it. It then resets
 * its success, error and result variables and works on _submissionCache.CurrentSubmissionUnit.
 * Each check compares entries inside that unit and also looks identifiers up in the cache's stored
 * data. Every problem is reported through Extension.Finding and also added as an item element to
 * an XML "items" tree, which is published through a result variable that names a second variable.
 * Any exception is passed to Extension.HandleError with an action-specific message key.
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
    public partial class eVExtension_VALMEMEX
    {
        /// <summary>
        /// Stores the current submission unit through _submissionCache. Only the success and error
        /// variables are used, and no result XML is produced.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{D604188A-DD86-4542-AC02-79FC1821986D}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Persist current application sequence",
        Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void PersistCurrentApplicationSequence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The index selects which implementation's ActionParameters are read. The same index
            // is passed on to HandleError and Finding so that results are tied to that
            // implementation.
            int i = Extension.GetActionParamsIndex(rule, modParams);
            var p = rule.Implementations[i].ActionParameters;

            var save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams).Trim();
            var save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams).Trim();
            // Flag text is trimmed before Misc.BoolFromString turns it into a bool. Parameters
            // resolved without the extra arguments are the output variable names.
            var report_error = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());

            // Outputs are reset before any work, so stale values from an earlier run never remain.
            // After this, only HandleError, which receives both variable names, can record a
            // failure.
            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);

            try
            {
                // Any exception thrown while persisting is caught below, so this action never
                // throws to the workflow.
                this._submissionCache.PersistCurrentSubmissionUnit();
            }
            catch (Exception ex)
            {
                this.Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_persist_application_sequence_error"), ex);
            }
        }

        /// <summary>
        /// Checks Document identifiers for duplicates within the current submission unit and
        /// against stored documents. The ignore-possible-updates flag narrows which documents take
        /// part.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{84534C8E-804B-4E85-BAFB-29F6E5719AE5}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check uniqueness of Document identifiers",
        Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_IGNORE_POSSIBLE_UPDATES, LicKey = "eCTD")]
        public void CheckUniquenessOfDocumentIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int i = this.Extension.GetActionParamsIndex(rule, modParams);
            var p = rule.Implementations[i].ActionParameters;

            var save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams).Trim();
            var save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams).Trim();
            var save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams).Trim();
            var report_error = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            bool ignorePossibleUpdates = Misc.BoolFromString(Extension.GetParamResolved(P_IGNORE_POSSIBLE_UPDATES, p, modParams, false, "false").Trim());
            
            // Success starts as true, and the result variable starts empty, so a run that finds
            // nothing still leaves defined values.
            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            try
            {
                // Root element that collects one item per finding. It is serialized at the end
                // only if a result variable is named.
                var items = new XElement("items");

                // Document duplicates within submission unit.
                var submissionUnitDocumentDuplicates = _submissionCache.CurrentSubmissionUnit.Documents
                    .Where(d => !d.IsUpdate && (!ignorePossibleUpdates || d.DocumentTextReferenceValue != null))
                    .GroupBy(d => d.IdRoot)
                    .ToList();
                // The grouping above keeps only documents that are not updates and, when
                // ignorePossibleUpdates is set, also have a DocumentTextReferenceValue. Groups
                // with more than one member are duplicates. Example: new A, new A, new B and
                // update A give groups A:2 and B:1, so only A is reported. The ToList lets the
                // global loop below reuse the same groups.
                var submissionUnitDocumentDuplicateIds = submissionUnitDocumentDuplicates
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key);

                // Each duplicated IdRoot is reported once, and its target_id is the bare
                // identifier.
                foreach (var id in submissionUnitDocumentDuplicateIds)
                {
                    items.Add(new XElement("item",
                        new XAttribute("target_id", id),
                        new XAttribute("error_code", "duplicated_document_submission_unit")));

                    Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_in_submission_unit"), false, id);
                }

                // Document duplicates in database with other eCTD applications.
                foreach (string id in submissionUnitDocumentDuplicates.Select(g => g.Key))
                {
                    // Every grouped identifier is looked up, including those that are unique in
                    // this unit. A stored document with the same IdRoot counts as a global
                    // duplicate.
                    var duplicateDocument = _submissionCache.GetDocument(id);
                    if (duplicateDocument != null)
                    {
                        // The stored document's submission unit supplies the application
                        // identifier and sequence number for both the target_id and the message.
                        ZALVAVIA.eValidator.SubmissionCache.Models.SubmissionUnit duplicateSubmissionUnit = _submissionCache.GetSubmissionUnit(duplicateDocument.SubmissionUnitIdFk);
                        // The target_id takes the form "id|application identifier|sequence
                        // number", which tells it apart from the bare-id items added above.
                        items.Add(new XElement("item",
                            new XAttribute("target_id", $"{id}|{_submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit)}|{duplicateSubmissionUnit.SequenceNumber}"),
                            new XAttribute("error_code", "duplicated_document_global")));

                        // The detailed finding text is built here and then passed as the argument
                        // of the generic global-duplicate message below.
                        string finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global_finding",
                                                         id,
                                                         _submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit),
                                                         duplicateSubmissionUnit.SequenceNumber);

                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global"), false, finding);
                    }
                }

                // The result is published indirectly. For example, if save_result_to is "res",
                // variable res is set to "res_" and variable res_ holds unformatted XML such as
                // <items><item target_id="X" error_code="..."/></items>.
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised in the middle of the loops, ends the check
                // here. Items collected so far are then not published.
                this.Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_error"), ex);
            }
        }

        /// <summary>
        /// Checks Context of Use identifiers within the current unit and against stored COUs. The
        /// global-scope flag is passed to the lookup, and the only-replaced flag limits output to
        /// duplicates of obsolete COUs.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{4E9F59F0-5F7D-4E2B-B1B8-17A53D890870}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check uniqueness of Context of Use identifiers",
        Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_USE_GLOBAL_SCOPE + "," + P_ONLY_REPLACED_DELETED, LicKey = "eCTD")]
        public void CheckUniquenessOfContextOfUseIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int i = this.Extension.GetActionParamsIndex(rule, modParams);
            var p = rule.Implementations[i].ActionParameters;

            var save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams).Trim();
            var save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams).Trim();
            var save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams).Trim();
            var report_error = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            var global_scope = Misc.BoolFromString(Extension.GetParamResolved(P_USE_GLOBAL_SCOPE, p, modParams, false, "false").Trim());
            // When onlyReplaced is true, the within-unit check and the plain global branch are
            // both skipped.
            bool onlyReplaced = Misc.BoolFromString(Extension.GetParamResolved(P_ONLY_REPLACED_DELETED, p, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            try
            {
                var items = new XElement("items");

                // The within-unit pass ignores updates and COUs whose IdRoot is
                // LEAF_REFERENCE_OID.
                if (!onlyReplaced)
                {
                    // COU duplicates within submission unit.
                    var submissionUnitCouDuplicates = _submissionCache.CurrentSubmissionUnit.ContextOfUses
                        .Where(cou => !cou.IsUpdate && cou.IdRoot != LEAF_REFERENCE_OID)
                        .GroupBy(cou => cou.IdRoot)
                        .Where(cou => cou.Count() > 1)
                        .Select(g => g.First());

                    // Only the first COU of each duplicated IdRoot group is reported, and its Code
                    // goes into target_id. The current unit's application identifier and sequence
                    // number complete the target_id.
                    foreach (var couDuplicate in submissionUnitCouDuplicates)
                    {
                        items.Add(new XElement("item",
                            new XAttribute("target_id", $"{couDuplicate.IdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit)}|{_submissionCache.CurrentSubmissionUnit.SequenceNumber}|{couDuplicate.Code}"),
                            new XAttribute("error_code", "duplicated_cou_submission_unit")));

                        // This within-unit finding reuses the global-finding text key, filled with
                        // the current unit's values.
                        string finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding",
                                                     couDuplicate.IdRoot,
                                                     _submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit),
                                                     _submissionCache.CurrentSubmissionUnit.SequenceNumber,
                                                     couDuplicate.Code);

                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_in_submission_unit"), false, finding);
                    }
                }

                // COU duplicates in database with other eCTD applications.
                var submissionUnitCouDuplicateIds = _submissionCache.CurrentSubmissionUnit.ContextOfUses
                    .Where(cou => !cou.IsUpdate && 
                            cou.StatusCode != null && 
                            !cou.StatusCode.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase))
                    .GroupBy(cou => cou.IdRoot)
                    .Select(g => g.Key);

                // The candidates are the distinct IdRoots of non-update COUs whose StatusCode is
                // set and is not suspended, compared case-insensitively. Each candidate is looked
                // up once in stored data.
                foreach (var couDuplicateId in submissionUnitCouDuplicateIds)
                {
                    // The global_scope flag is passed through unchanged. A null result means no
                    // stored COU shares this IdRoot, and the identifier is skipped.
                    var couDuplicate = _submissionCache.GetContextOfUse(couDuplicateId, global_scope);
                    if (couDuplicate != null)
                    {
                        // The suspended test decides whether a replacement lookup happens. A
                        // suspended stored COU is reported as obsolete without any replacement
                        // search.
                        bool isSuspended = couDuplicate.StatusCode.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase);

                        ZALVAVIA.eValidator.SubmissionCache.Models.ContextOfUse replacement = null;
                        if (!isSuspended)
                        {
                            replacement = _submissionCache.GetContextOfUseReplacement(couDuplicate.IdRoot);
                            // If a replacement exists, it takes the place of the stored COU. From
                            // here on, its submission unit and Code are used, while target_id
                            // still starts with couDuplicateId.
                            couDuplicate = replacement ?? couDuplicate;
                        }
                        
                        // This unit supplies the application identifier and sequence number for
                        // whichever COU was selected above.
                        ZALVAVIA.eValidator.SubmissionCache.Models.SubmissionUnit duplicateSubmissionUnit = _submissionCache.GetSubmissionUnit(couDuplicate.SubmissionUnitIdFk);

                        // Decision table: a stored COU that is suspended or replaced gives
                        // duplicate_of_obsolete_cou, even when onlyReplaced is set. An active COU
                        // without a replacement gives duplicated_cou_global, but only when
                        // onlyReplaced is false. Example: an active COU with no replacement and
                        // onlyReplaced true produces nothing.
                        if (isSuspended || replacement != null) 
                        {
                            // Duplicate is suspended or another COU exists that replaces it => not a duplicate
                            items.Add(new XElement("item",
                                new XAttribute("target_id", $"{couDuplicateId}|{_submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit)}|{duplicateSubmissionUnit.SequenceNumber}|{couDuplicate.Code}"),
                                new XAttribute("error_code", "duplicate_of_obsolete_cou")));

                            string finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete_finding",
                                                         couDuplicateId,
                                                         _submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit),
                                                         duplicateSubmissionUnit.SequenceNumber,
                                                         couDuplicate.Code);

                            // The obsolete case is reported through Finding with the same argument
                            // pattern as the plain duplicate.
                            Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete"), false, finding);
                        }
                        else if (!onlyReplaced) 
                        {
                            // The item has the same target_id layout as the obsolete case. Only
                            // the error_code and message keys differ.
                            items.Add(new XElement("item",
                                new XAttribute("target_id", $"{couDuplicateId}|{_submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit)}|{duplicateSubmissionUnit.SequenceNumber}|{couDuplicate.Code}"),
                                new XAttribute("error_code", "duplicated_cou_global")));

                            string finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding",
                                                         couDuplicateId,
                                                         _submissionCacheConfiguration.GetApplicationIdentifier(duplicateSubmissionUnit),
                                                         duplicateSubmissionUnit.SequenceNumber,
                                                         couDuplicate.Code);

                            Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global"), false, finding);
                        }
                    }
                }

                // The result is published with the same two-variable indirection as in the
                // document check.
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                this.Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_error"), ex);
            }
        }

        /// <summary>
        /// Checks Keyword identifiers within the current unit and against stored keywords found by
        /// code system and code. Two flags about display names influence when a duplicate is
        /// reported.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{0BE9A474-3BE2-4CB4-905D-859EEF48DA3B}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check uniqueness of Keyword identifiers",
        Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_REPORT_DIFFERENT_DISPLAY_NAME + "," + P_REPORT_SAME_DISPLAY_NAME, LicKey = "eCTD")]
        public void CheckUniquenessOfKeywordIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int i = this.Extension.GetActionParamsIndex(rule, modParams);
            var p = rule.Implementations[i].ActionParameters;

            var save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams).Trim();
            var save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams).Trim();
            var save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams).Trim();
            var report_error = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            bool reportDifferentDisplayName = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_DIFFERENT_DISPLAY_NAME, p, modParams, false, "false").Trim());
            bool reportSameDisplayName = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_SAME_DISPLAY_NAME, p, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            try
            {
                var items = new XElement("items");

                // Keyword duplicates within submission unit.
                var submissionUnitKeywordDuplicates = _submissionCache.CurrentSubmissionUnit.Keywords
                    .GroupBy(k => k.Identifier)
                    .Where(g => g.Count() > 1);

                // Each group holds keywords that share an Identifier within this unit and has at
                // least two members. The loop variable is the whole group, and its Key is the
                // identifier.
                foreach (var id in submissionUnitKeywordDuplicates)
                {
                    // Display names that occur more than once inside the group. Any such repeat
                    // sets displayNameDuplicate.
                    var duplicateDisplayNames = id.GroupBy(k => k.ValueDisplayNameValue)
                        .Where(g => g.Count() > 1)
                        .ToList();

                    bool displayNameDuplicate = duplicateDisplayNames.Any();
                    // The group counts as an update if any one of its keywords is an update.
                    bool isUpdate = id.Any(k => k.IsUpdate);

                    // True when no two keywords in the group share a Type. Example: types T1 and
                    // T2 give true, so the group is always reported. Types T1 and T1 give false,
                    // which leaves the decision to IsKeywordUniquenessFinding.
                    bool sameTypeValues = !id.GroupBy(k => k.Type)
                        .Where(g => g.Count() > 1)
                        .Any();

                    // A single item and a single finding are produced per duplicated Identifier,
                    // whatever the group size.
                    if (sameTypeValues || IsKeywordUniquenessFinding(displayNameDuplicate, isUpdate, reportSameDisplayName, reportDifferentDisplayName))
                    {
                        items.Add(new XElement("item",
                            new XAttribute("target_id", id.Key),
                            new XAttribute("error_code", "duplicated_keyword_submission_unit")));

                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_in_submission_unit"), false, id.Key);
                    }
                }

                // Keyword duplicates in database with other eCTD applications.
                foreach (var keyword in _submissionCache.CurrentSubmissionUnit.Keywords)
                {
                    // A keyword with the same code was used in a previous application.
                    var keywordDuplicate = _submissionCache.GetKeyword(keyword.ValueCodeSystem, keyword.ValueCode);
                    // Every keyword in the unit is checked, updates included. A stored keyword
                    // with the same code system and code counts as a match.
                    if (keywordDuplicate != null)
                    {
                        // String Equals compares case-sensitively. The result fills the same
                        // parameter slot that displayNameDuplicate fills in the within-unit check.
                        bool sameDisplayName = keyword.ValueDisplayNameValue.Equals(keywordDuplicate.ValueDisplayNameValue);
                        // A Type that differs from the stored keyword is always reported, whatever
                        // the display-name flags are.
                        bool typeMismatch = !keyword.Type.Equals(keywordDuplicate.Type);

                        if ( typeMismatch || IsKeywordUniquenessFinding(sameDisplayName, keyword.IsUpdate, reportSameDisplayName, reportDifferentDisplayName))
                        {
                            // When the stored keyword's submission unit is not found, "unknown" is
                            // used as its sequence number.
                            string duplicateSequence = _submissionCache.GetSubmissionUnit(keywordDuplicate.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";

                            // The target_id takes the form "identifier|sequence" and, unlike the
                            // COU items, carries no application identifier.
                            items.Add(new XElement("item",
                                new XAttribute("target_id", $"{keyword.Identifier}|{duplicateSequence}"),
                                new XAttribute("error_code", "duplicated_keyword_application")));

                            string finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_finding",
                                                            keyword.ValueCode,
                                                            keyword.ValueCodeSystem,
                                                            duplicateSequence);

                            // The finding message carries the code, the code system and the stored
                            // sequence, but not the keyword Identifier.
                            Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_application"), false, finding);

                        }
                    }
                }

                // The result is published the same way as in the other checks: the result variable
                // names a second variable with a trailing underscore, which holds the XML.
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // On error, HandleError receives the keyword-specific message key together with
                // the success and error variable names.
                this.Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_error"), ex);
            }
        }
    }
}
