/*
 * Runs eCTD 4.0 validation checks and builds a study view over submission data held in
 * _submissionCache, with _cvMappingManager supplying the controlled-vocabulary lookup for
 * keywords. Each exported workflow method follows the same sequence. It resolves its parameters,
 * resets its output variables, and collects problems as item elements under an "items" root,
 * calling Extension.Finding once per problem. It then stores the XML through a second, indirectly
 * named variable. Any exception raised inside the check goes to Extension.HandleError instead of
 * reaching the workflow. TryGetStudy is a private helper used only while building the study view.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX
    {
        /// <summary>
        /// Checks that active contexts of use have distinct priority numbers, first among those in
        /// the current submission unit and then against contexts of use from earlier units that
        /// still apply. What counts as the same priority is decided entirely by
        /// ContextOfUsePriorityNumberComparer.
        /// </summary>
        [Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{DBF8472B-EBC8-4F5E-A435-1A828780FB4D}", Category = "VALMEMEX (eCTD 4.0)", Subject = "FDA", Check = "Check uniqueness of priority number", Parameters = "save_success_to,save_error_to,save_result_to,report_error", LicKey = "eCTD")]
        public void CheckUniquenessOfPriorityNumber(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ZALVAVIA.Automator.ActionParam> modParams)
        {
            // Selects which implementation of the rule supplies the base parameters; modParams is
            // passed along so GetParamResolved can resolve each value against both sets.
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ZALVAVIA.Automator.ActionParam> Params = rule.Implementations[i].ActionParameters;

            // initialize
            string save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, Params, modParams, false, string.Empty).Trim();
            string save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, Params, modParams, false, string.Empty).Trim();
            string save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, Params, modParams, false, string.Empty).Trim();
            // report_error falls back to the string "false" when the parameter is not given, so
            // findings are not reported as errors by default.
            bool report_error = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, Params, modParams, false, "false").Trim());

            // The outputs are reset before any work so values from an earlier run never survive.
            // Success starts as true, and the Finding and HandleError calls receive
            // save_success_to.
            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            // check
            try
            {
                // A context of use counts as replaced if the cache holds a replacement for its id
                // root, or if any context of use in the current unit lists that id root in its
                // Replaces entries.
                bool ReplacedInPreviousOrCurrentSubmissionUnit(string contextOfUseIdRoot)
                {
                    return _submissionCache.GetContextOfUseReplacement(contextOfUseIdRoot) != null ||
                            _submissionCache.CurrentSubmissionUnit.ContextOfUses.FirstOrDefault(cou => cou.Replaces.Any(qy => qy.ReplaceIdRoot == contextOfUseIdRoot)) != null;
                }

                // A missing status code counts as not suspended because of the ?? false. The
                // status is compared case-insensitively, both on the entry itself and on the
                // current unit's entry with the same id root.
                bool SuspendedInPreviousOrCurrentSubmissionUnit(ContextOfUse contextOfUse)
                {
                    return (contextOfUse.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (_submissionCache.CurrentSubmissionUnit.ContextOfUses.FirstOrDefault(cou => cou.IdRoot == contextOfUse.IdRoot)?.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.OrdinalIgnoreCase) ?? false);
                }

                // Updated entries are skipped in the second pass because the first pass already
                // compared them with their new priority number.
                bool UpdatedInCurrentSubmissionUnit(string contextOfUseIdRoot)
                {
                    return _submissionCache.CurrentSubmissionUnit.ContextOfUses.Any(cou => cou.IdRoot == contextOfUseIdRoot && cou.IsUpdate);
                }

                XElement xResult = new XElement("items");

                // With this comparer, Add returns false when an equal entry is already present.
                // The first context of use with a given priority stays in the set, and each later
                // one is reported against it.
                var current = new HashSet<ContextOfUse>(new ContextOfUsePriorityNumberComparer());
                foreach (ContextOfUse contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Only active entries take part. This is an exact string comparison, unlike
                    // the case-insensitive suspended test above.
                    if (contextOfUse.StatusCode != COU_STATUS_ACTIVE)
                        continue;

                    ContextOfUse cou = contextOfUse;
                    // An update entry only carries the changed priority. It is merged with the
                    // earlier definition from the cache, and if no earlier definition is found the
                    // entry is skipped entirely.
                    if (contextOfUse.IsUpdate)
                    { 
                        ContextOfUse originalContextOfUse = _submissionCache.GetContextOfUse(contextOfUse.IdRoot, false);
                        if (originalContextOfUse == null)
                            continue;

                        // The keyword list is copied into a new list, while the keyword objects
                        // inside it are shared with the cached original.
                        cou = new ContextOfUse
                        {
                            IdRoot = originalContextOfUse.IdRoot,
                            Code = originalContextOfUse.Code,   
                            PriorityNumber = contextOfUse.PriorityNumber,   // use the now modified priority number
                            Keywords = new List<ContextOfUseKeyword>(originalContextOfUse.Keywords)
                        };
                    }

                    // Each keyword is checked against the controlled-vocabulary lookup before the
                    // entry is compared. ToList iterates over a copy of the keyword sequence.
                    cou.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));

                    if (current.Add(cou) == false)
                    {
                        // TryGetValue returns the element already stored in the set, so cou2 is
                        // the earlier context of use that holds the same priority.
                        _ = current.TryGetValue(cou, out ContextOfUse cou2);
                        // target_id joins priority|idRoot|code|otherIdRoot. For example, priority
                        // 2, id roots A and B, and code X give "2|A|X|B".
                        xResult.Add(new XElement("item",
                            new XAttribute("target_id", cou.PriorityNumber + "|" + cou.IdRoot + "|" + cou.Code + "|" + cou2.IdRoot),
                            new XAttribute("error_code", "duplicated_priority_submission_unit")
                        ));

                        // The finding text receives the same four values as target_id, in the same
                        // order.
                        string findingCode = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit_finding", cou.PriorityNumber, cou.IdRoot, cou.Code, cou2.IdRoot);
                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit"), false, findingCode);
                    }
                }

                // Contexts of use that are replaced, suspended or updated now are skipped. The
                // rest are only looked up in the set and never added, so a finding here is always
                // a clash with an entry from the current unit.
                foreach (ContextOfUse contextOfUse in _submissionCache.GetContextOfUses())
                {
                    if (ReplacedInPreviousOrCurrentSubmissionUnit(contextOfUse.IdRoot))
                        continue;

                    if (SuspendedInPreviousOrCurrentSubmissionUnit(contextOfUse))
                        continue;

                    if (UpdatedInCurrentSubmissionUnit(contextOfUse.IdRoot))
                        continue;

                    contextOfUse.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));

                    // cou is the current-unit entry whose priority matches the earlier context of
                    // use.
                    if (current.TryGetValue(contextOfUse, out ContextOfUse cou))
                    {
                        // The sequence number of the unit holding the earlier context of use is
                        // used; it becomes "unknown" when that unit cannot be found.
                        string submissionSequenceNumber = _submissionCache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";

                        // This target_id has five parts: priority|current idRoot|earlier
                        // code|earlier idRoot|sequence.
                        xResult.Add(new XElement("item",
                            new XAttribute("target_id", contextOfUse.PriorityNumber + "|" + cou.IdRoot + "|" + contextOfUse.Code + "|" + contextOfUse.IdRoot + "|" + submissionSequenceNumber),
                            new XAttribute("error_code", "duplicated_priority_application")
                        ));

                        string findingCode = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_application_finding", contextOfUse.PriorityNumber, cou.IdRoot, contextOfUse.Code, contextOfUse.IdRoot, submissionSequenceNumber);
                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_unique_duplicate_application"),false, findingCode);
                    }
                }

                // The result is stored indirectly. The named variable receives the name of a
                // second variable, and that second variable holds the XML. For example, "res"
                // gives res = "res_" and res_ = "<items>…</items>". Nothing is stored when no name
                // is given.
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // When an exception occurs the result XML is not stored. The message here comes
                // from I18N.L10N, while the other methods use I18N.AddWrapper.
                Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.L10N("i18n_txt_rpt_check_priority_number_unique_error"), ex);
            }
        }


        /// <summary>
        /// Flags keyword definitions in the current unit that are not marked as updates but give a
        /// known code system and code a different display name than the existing keyword of the
        /// same type.
        /// </summary>
        [Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{6B2D689F-962F-4E1C-88AA-63EF56FCD6E8}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check correctness of Keyword definition updates", Parameters = "save_success_to,save_error_to,save_result_to,report_error", LicKey = "eCTD")]
        public void CheckCorrectnessOfKeywordDefinitionUpdates(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ZALVAVIA.Automator.ActionParam> modParams)
        {
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ZALVAVIA.Automator.ActionParam> Params = rule.Implementations[i].ActionParameters;

            // initialize
            string save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, Params, modParams, false, string.Empty).Trim();
            string save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, Params, modParams, false, string.Empty).Trim();
            string save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, Params, modParams, false, string.Empty).Trim();
            bool report_error = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, Params, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            // check
            try
            {
                XElement xResult = new XElement("items");

                // Entries marked as updates are excluded, since they are allowed to change the
                // display name.
                foreach (var keyword in _submissionCache.CurrentSubmissionUnit.Keywords.Where(k => k.IsUpdate == false))
                {
                    // Keywords without a display name cannot conflict and are skipped.
                    if (keyword.ValueDisplayNameValue != null)
                    {
                        // A null result means the code system and code pair is new, so no finding
                        // is raised.
                        Keyword existingKeyword = _submissionCache.GetKeyword(keyword.ValueCodeSystem, keyword.ValueCode);
                        // Both the display-name and type comparisons are ordinal and
                        // case-sensitive. For example, an existing "Study A" and a new "Study B"
                        // of the same type raise a finding.
                        if (existingKeyword != null && !existingKeyword.ValueDisplayNameValue.Equals(keyword.ValueDisplayNameValue) && keyword.Type.Equals(existingKeyword.Type))
                        {
                            // target_id joins identifier|new display name|existing display name.
                            xResult.Add(new XElement("item",
                                new XAttribute("target_id", keyword.Identifier + "|" + keyword.ValueDisplayNameValue + "|" + existingKeyword.ValueDisplayNameValue),
                                new XAttribute("error_code", "keyword_update_not_marked")
                            ));

                            string findingCode = I18N.AddWrapper("i18n_txt_rpt_check_keyword_update_not_marked_finding", keyword.ValueCode, keyword.ValueCodeSystem, keyword.ValueDisplayNameValue, existingKeyword.ValueDisplayNameValue);
                            Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_keyword_update_not_marked"), false, findingCode);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_keyword_update_error"), ex);
            }
        }

        /// <summary>
        /// Reports contexts of use in the current unit that have a non-active status while being
        /// initial definitions.
        /// </summary>
        [Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{E03EA905-50F5-4161-ADCF-8165DE6ED092}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check correctness of initial Context of Use definition", Parameters = "save_success_to,save_error_to,save_result_to,report_error", LicKey = "eCTD")]
        public void CheckCorrectnessOfInitialContextOfUseDefinition(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ZALVAVIA.Automator.ActionParam> modParams)
        {
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ZALVAVIA.Automator.ActionParam> Params = rule.Implementations[i].ActionParameters;

            // initialize
            string save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, Params, modParams, false, string.Empty).Trim();
            string save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, Params, modParams, false, string.Empty).Trim();
            string save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, Params, modParams, false, string.Empty).Trim();
            bool report_error = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, Params, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            // check
            try
            {
                XElement xResult = new XElement("items");

                // initial Context of Uses must not be suspended!
                foreach (ContextOfUse contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(c => c.StatusCode != COU_STATUS_ACTIVE))
                {
                    // An entry counts as initial when the cache holds no earlier context of use
                    // with this id root and it has no IdExtension. Any status other than the
                    // active one qualifies, not only suspended.
                    if(_submissionCache.GetContextOfUse(contextOfUse.IdRoot, false) == null && string.IsNullOrEmpty(contextOfUse.IdExtension))
                    {
                        // A null id root is written as an empty target_id. The raw id root is also
                        // passed as the finding text.
                        xResult.Add(new XElement("item",
                            new XAttribute("target_id", contextOfUse.IdRoot ?? ""),
                            new XAttribute("error_code", "initial_cou_suspended")
                        ));

                        // One finding is raised per qualifying context of use.
                        Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_context_of_use_definition_suspended"), false, contextOfUse.IdRoot);
                    }
                }

                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_context_of_use_definition_error"), ex);
            }
        }

        /// <summary>
        /// Builds an XML view that groups study documents and leafs under study containers, each
        /// keyed by section code, keyword code and code system. For each active context of use in
        /// the current unit, the first keyword with the study code that resolves to a document or
        /// leaf is used. The container is filled with matching entries from BuildStudyLookups, and
        /// the current entry is added last.
        /// </summary>
        [Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{BC27E4AB-82FA-4ACF-B461-00228EC96B84}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Get current view for a study", Parameters = "save_success_to,save_error_to,save_result_to,report_error,use_lowercase,file_types,add_cou_id,indent_result,use_display_name_as_identifier", LicKey = "eCTD")]
        public void GetCurrentViewForStudy(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ZALVAVIA.Automator.ActionParam> modParams)
        {
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ZALVAVIA.Automator.ActionParam> Params = rule.Implementations[i].ActionParameters;

            // initialize
            string save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, Params, modParams, false, string.Empty).Trim();
            string save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, Params, modParams, false, string.Empty).Trim();
            string save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, Params, modParams, false, string.Empty).Trim();
            bool report_error = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, Params, modParams, false, "false").Trim());
            bool use_lowercase = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_USE_LOWERCASE, Params, modParams, false, "false").Trim());
            string file_types = Extension.GetParamResolved(P_FILE_TYPES, Params, modParams, false, string.Empty).Trim();

            bool add_cou_id = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_ADD_COU_ID, Params, modParams, false, "false").Trim());
            bool indent_result = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_INDENT_RESULT, Params, modParams, false, "false").Trim());
            bool use_display_name_as_identifier = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_USE_DISPLAY_NAME_AS_IDENTIFIER, Params, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            // check
            try
            {
                XElement xResult = new XElement("items");

                // file_types is a comma-separated list held in a case-insensitive set, and an
                // empty parameter gives an empty set. Entries are not trimmed, so "pdf, xml"
                // stores " xml" with its leading space. The set is passed to every
                // CreateStudyElement call.
                var fileTypesExcludeFilter = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string fileType in file_types.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    fileTypesExcludeFilter.Add(fileType);
                }

                //
                // (3) build reverse lookups for all annotations and leafs which refer to a Context of Use
                //

                BuildStudyLookups(out var annotationsByCurrentViewLookupKeys, out var leafsByCurrentViewLookupKeys, use_display_name_as_identifier, use_lowercase);

                //
                // (4) iterate over new Context of Uses
                //

                var contextOfUsesToCompare = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(contextOfUse => contextOfUse.StatusCode == COU_STATUS_ACTIVE).ToArray();

                // Progress is reported once per context of use, using a zero-based running index
                // and the total count.
                int i1 = 0, count = contextOfUsesToCompare.Length;
                foreach (var contextOfUse in contextOfUsesToCompare)
                {
                    rule.ReportProgress(contextOfUse.IdRoot, i1++, count);

                    //
                    // (5) iterate over New Context of Use keywords
                    // 

                    foreach (ContextOfUseKeyword contextOfUseKeyword in contextOfUse.Keywords)
                    {
                        // The keyword is resolved by code system and code. If it is null or its
                        // Code differs from the study code checked next, the keyword is skipped.
                        var keyword = GetKeywordFromCurrentSubmissionUnitOrDatabase(contextOfUseKeyword.CodeSystem, contextOfUseKeyword.Code);

                        //
                        // (6) Keyword must be of type STUDY
                        // 

                        if (keyword?.Code != "ich_keyword_type_8")
                            continue;

                        //
                        // (8) try get Context of Use document
                        //

                        var currentDocument = _submissionCache.CurrentSubmissionUnit.Documents.FirstOrDefault(d => d.IdRoot == contextOfUse.DocumentReferenceIdRoot);

                        // currentDocument may be null when no current-unit document has the
                        // context of use's document id root; it is passed by ref so
                        // GetDocumentOrLeaf can change it. The entry is placed only when the call
                        // returns true; otherwise the next keyword is tried.
                        if (GetDocumentOrLeaf(contextOfUse, ref currentDocument, out var currentLeaf, out var currentSubmissionUnit))
                        {
                            // The element for the current entry is built now but added last, after
                            // the earlier entries for the same study.
                            XElement xNewStudyElement = CreateStudyElement(Path.GetDirectoryName(currentSubmissionUnit.Path), currentDocument, currentSubmissionUnit.SequenceNumber, contextOfUse, currentLeaf, keyword, add_cou_id, fileTypesExcludeFilter);

                            //
                            // (10) if in current new CoU exists a study keyword which has other keyword in kitten studies, then we might have new studies...
                            //
                            if (!TryGetStudy(xResult, contextOfUse, keyword, out var xCurrentStudy))
                            {
                                // The key uses the same two flags that were passed to
                                // BuildStudyLookups, which keeps it comparable with the lookup
                                // keys built there.
                                CurrentViewLookupKey currentViewLookupKey = new CurrentViewLookupKey(contextOfUse.Code, keyword.ValueDisplayNameValue, use_display_name_as_identifier, use_lowercase);

                                // A new container is made only when TryGetStudy finds no study
                                // with the same section, code and code system in xResult.
                                xCurrentStudy = CreateStudyContainer(contextOfUse, keyword, currentViewLookupKey);

                                // we have to check leafs for kittens - if THIS study keyword is in kitten study... or not?
                                if (leafsByCurrentViewLookupKeys.TryGetValue(currentViewLookupKey, out var otherLeafs))
                                {
                                    // Each leaf tuple carries the sequence number, local
                                    // submission unit path and leaf. No document or context of use
                                    // is passed for these entries.
                                    foreach (var otherLeaf in otherLeafs)
                                    {
                                        var leafSequenceNumber = otherLeaf.Item1;
                                        var leafSubmissionUnitLocalPath = otherLeaf.Item2;
                                        var leafLeaf = otherLeaf.Item3;

                                        var xOtherStudyElement = CreateStudyElement(leafSubmissionUnitLocalPath, null, leafSequenceNumber, null, leafLeaf, keyword, add_cou_id, fileTypesExcludeFilter);

                                        xCurrentStudy.Add(xOtherStudyElement);
                                    }
                                }

                                //
                                // (11) kitten studies of current CoU
                                //
                                if (annotationsByCurrentViewLookupKeys.TryGetValue(currentViewLookupKey, out var otherContextOfUses))
                                {
                                    // Each tuple carries the sequence number, unit directory,
                                    // earlier context of use and its keyword. The document starts
                                    // as null and may be filled in through the ref parameter.
                                    foreach (var otherContextOfUse in otherContextOfUses)
                                    {
                                        var sequenceNumber = otherContextOfUse.Item1;
                                        var submissionUnitDirectory = otherContextOfUse.Item2;
                                        var CoU = otherContextOfUse.Item3;
                                        var keyword2 = otherContextOfUse.Item4;

                                        Document CoUDocument = null;
                                        if (GetDocumentOrLeaf(CoU, ref CoUDocument, out var CoUleaf, out var CoUSubmissionUnit))
                                        {
                                            var parent = xCurrentStudy;

                                            // An earlier context of use can share the lookup key
                                            // but have a different keyword code or code system,
                                            // for example when display names match. In that case
                                            // it goes into its own study container, found or
                                            // created and then added to xResult straight away. The
                                            // element is still built with the current keyword.
                                            if (keyword.ValueCode != keyword2.ValueCode || keyword.ValueCodeSystem != keyword2.ValueCodeSystem)
                                            {
                                                if (!TryGetStudy(xResult, CoU, keyword2, out parent))
                                                {
                                                    CurrentViewLookupKey currentViewLookupKey2 = new CurrentViewLookupKey(CoU.Code, keyword2.ValueDisplayNameValue, use_display_name_as_identifier, use_lowercase);

                                                    parent = CreateStudyContainer(CoU, keyword2, currentViewLookupKey2);

                                                    xResult.Add(parent);
                                                }
                                            }

                                            parent.Add(CreateStudyElement(submissionUnitDirectory, CoUDocument, sequenceNumber, CoU, CoUleaf, keyword, add_cou_id, fileTypesExcludeFilter));

                                        }
                                    }
                                }

                                // Removing the key means these earlier entries are attached to
                                // only one container created in this loop, even if a later context
                                // of use builds the same key.
                                annotationsByCurrentViewLookupKeys.Remove(currentViewLookupKey);
                                leafsByCurrentViewLookupKeys.Remove(currentViewLookupKey);

                                // The container joins xResult only after it is filled. Since
                                // TryGetStudy searches xResult, later contexts of use find it only
                                // from this point on.
                                xResult.Add(xCurrentStudy);
                            }

                            xCurrentStudy.Add(xNewStudyElement);

                            // Only the first study keyword that resolves to a document or leaf is
                            // used for each context of use.
                            break;
                        }
                    }
                }

                //
                // (7) create VALMEMEX structure output
                //

                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    // indent_result chooses between indented and single-line XML.
                    string content = xResult.ToString(indent_result ? SaveOptions.None : SaveOptions.DisableFormatting);
                    Extension.SetVariable(save_result_to + "_", content);
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_get_current_study_view_error"), ex);
            }
        }

        /// <summary>
        /// Finds the first study element anywhere under xResult whose section, code and code_system
        /// child texts exactly equal the context of use code and the keyword's code and code
        /// system. Returns false with a null element when none matches.
        /// </summary>
        private static bool TryGetStudy(XElement xResult, ContextOfUse contextOfUse, Keyword keyword, out XElement existingStudy)
        {
            string xpath = $"//study[section/text()='{contextOfUse.Code}' and code/text()='{keyword.ValueCode}' and code_system/text()='{keyword.ValueCodeSystem}']";
            existingStudy = xResult.XPathSelectElement(xpath);
            return existingStudy != null;
        }


        /// <summary>
        /// Raises one finding when the cache returns no submission units for the current unit's
        /// submission id root.
        /// </summary>
        [Export("MethodExport")]
        [ZALVAVIA.Automator.WorkflowExtensionExport(Id = "{B52D07CE-BC7F-4A6C-920D-3159B9AD37D7}", Category = "VALMEMEX (eCTD 4.0)", Subject = "FDA", Check = "Check if the submission identifier referenced exists", Parameters = "save_success_to,save_error_to,save_result_to,report_error", LicKey = "eCTD")]
        public void CheckSubmissionIdentifierReferenced(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ZALVAVIA.Automator.ActionParam> modParams)
        {
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ZALVAVIA.Automator.ActionParam> Params = rule.Implementations[i].ActionParameters;

            // initialize
            string save_success_to = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, Params, modParams, false, string.Empty).Trim();
            string save_error_to = Extension.GetParamResolved(P_SAVE_ERROR_TO, Params, modParams, false, string.Empty).Trim();
            string save_result_to = Extension.GetParamResolved(P_SAVE_RESULT_TO, Params, modParams, false, string.Empty).Trim();
            bool report_error = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, Params, modParams, false, "false").Trim());

            Extension.SetVariable(save_success_to, true);
            Extension.SetVariable(save_error_to, string.Empty);
            Extension.SetVariable(save_result_to, string.Empty);

            // check
            try
            {
                XElement xResult = new XElement("items");

                // Submission identifier referenced in Submission Level-0 sequence 0000 must exist
                if (_submissionCache.GetSubmissionUnits(_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot).Length == 0)
                {
                    // target_id is the submission id root that could not be matched.
                    xResult.Add(new XElement("item",
                        new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot),
                        new XAttribute("error_code", "invalid_submission_id_reference")
                    ));

                    string findingCode = I18N.AddWrapper("i18n_txt_rpt_check_submission_referenced_not_found_finding", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot);
                    Extension.Finding(rule, i, save_success_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_submission_referenced_not_found"), false, findingCode);
                }

                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable(save_result_to, save_result_to + "_");
                    Extension.SetVariable(save_result_to + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // On an exception, HandleError receives the output variable names and a wrapped
                // message, and the result XML is not stored.
                Extension.HandleError(rule, i, save_success_to, save_error_to, report_error, I18N.AddWrapper("i18n_txt_rpt_check_submission_referenced_error"), ex);
            }
        }
    }
}
