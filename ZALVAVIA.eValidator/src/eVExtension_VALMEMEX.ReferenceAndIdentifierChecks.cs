/*
 * Six workflow checks on the submission cache for eCTD 4.0 submissions. They test whether a
 * referenced application exists, whether context-of-use document references resolve, whether
 * document updates agree with earlier definitions, and whether submission unit, submission and
 * application identifiers are unique. Every check follows the same steps: select the current
 * implementation's parameters, resolve and trim the output variable names, preset success to true
 * and the error and result variables to empty, run the check inside a try, and pass any exception
 * to Extension.HandleError. All checks except the first also collect their findings as item
 * elements with target_id and error_code into one items element, which is stored through a
 * two-variable indirection. All checks read the shared _submissionCache, mostly its
 * CurrentSubmissionUnit, and some also ask _submissionCacheConfiguration.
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
using ZALVAVIA.eValidator.SubmissionCache.SubmissionAccess;

namespace ZALVAVIA.eValidator
{


    /// <summary>
    /// Extension class implementing the eCTD submission validation checks. Extension methods for Rule Activities.
    /// </summary>
    public partial class eVExtension_VALMEMEX
    {
        /// <summary>
        /// Check whether a referenced application exists.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{6A0CDC24-8570-451B-83D5-AE5D005487E5}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check if referenced application exists",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_REFERENCED_APPLICATION,
            LicKey = "eCTD")]
        public void CheckExistenceOfApplicationReference(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The index selects which of the rule's implementations applies for these module
            // parameters. That implementation's ActionParameters are then read by GetParamResolved
            // together with modParams.
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            // Each output variable name is trimmed, so a parameter made only of spaces becomes an
            // empty name.
            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            // ReportError is resolved with a "false" fallback and converted by
            // Misc.BoolFromString. This check raises no findings, so the flag is only forwarded to
            // HandleError.
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());
            // The trimmed value is later looked up as a submission id extension. No other form of
            // reference is tried.
            var referencedApplication = Extension.GetParamResolved(P_REFERENCED_APPLICATION, activityParams, modParams).Trim();

            // Outputs are preset before the try: success true, no error text, and result false. A
            // lookup that throws therefore leaves the result at false.
            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            Extension.SetVariable(SaveResultTo, false);

            try
            {
                // Existence means only that the cache returns a non-null submission unit for the
                // extension. For example, an extension with no matching unit gives false, which is
                // the value already preset.
                var existsApplication = _submissionCache.GetSubmissionUnitBySubmissionIdExtension(referencedApplication) != null;

                // The result is written only when a result variable name was given. A missing
                // application never sets the success variable to false, so callers must read the
                // result variable to learn the outcome.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, existsApplication);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup goes to HandleError with the success and error
                // variable names, the ReportError flag and this check's message key.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_existence_referenced_application_error"), ex);
            }
        }

        /// <summary>
        /// Check that all referenced Document identifiers have been defined somewhere.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{E12FFFB6-FF88-4355-A776-FA3D90FBCDFC}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check that all referenced Document identifiers have been defined somewhere",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckReferencedDocumentIdentifiersDefined(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The parameter setup matches the other checks. This check takes no extra input and
            // works entirely from the current submission unit.
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());

            // Here the result is preset to an empty string rather than false. On success it is
            // replaced by the name of a second variable that holds XML.
            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            Extension.SetVariable(SaveResultTo, string.Empty);

            try
            {
                // Collects one item per unresolved reference. When every reference resolves it
                // stays empty and serializes as <items />.
                var items = new XElement("items");

                // Computed once per call from the current submission unit and reused for every
                // context of use. It decides whether references made by extension are checked at
                // all.
                var allowForwardCompatibility = _submissionCacheConfiguration
                    .IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);

                // Each context of use is examined on its own. Several contexts pointing at the
                // same missing identifier therefore produce several items and several findings.
                foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Contexts without a document reference root are skipped entirely, even when
                    // an extension is set.
                    if (contextOfUse.DocumentReferenceIdRoot != null)
                    {
                        // A non-empty extension marks a leaf reference. An empty or null extension
                        // falls back to matching the root against documents.
                        if (!String.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
                        {
                            // When forward compatibility is not allowed, a leaf reference is
                            // accepted without any lookup. Only the boolean returned by
                            // IsReferencedLeafFound decides the outcome.
                            if (allowForwardCompatibility && !IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out var leaf))
                            {
                                // For leaves the target_id carries the extension rather than the
                                // root, so the result XML identifies leaves and documents by
                                // different fields.
                                items.Add(new XElement("item", new XAttribute("target_id", contextOfUse.DocumentReferenceIdExtension), new XAttribute("error_code", "referenced_leaf_not_found")));
                                // One finding per missing leaf is raised, passing the extension as
                                // its detail along with the success variable name and the
                                // ReportError flag.
                                Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                                    I18N.AddWrapper("i18n_txt_rpt_referenced_leaf_identifier_not_found"), false,
                                    contextOfUse.DocumentReferenceIdExtension);
                            }
                        }
                        else
                        {
                            // The root counts as defined if any document in the current unit has
                            // that IdRoot, or else if the cache's GetDocument finds it. The cache
                            // is consulted only when the local list has no match. For example,
                            // root R absent locally with GetDocument(R) returning null gives one
                            // referenced_document_not_found item.
                            if (!_submissionCache.CurrentSubmissionUnit.Documents.Select(d => d.IdRoot).Contains(contextOfUse.DocumentReferenceIdRoot) &&
                                null == _submissionCache.GetDocument(contextOfUse.DocumentReferenceIdRoot))
                            {
                                items.Add(new XElement("item", new XAttribute("target_id", contextOfUse.DocumentReferenceIdRoot), new XAttribute("error_code", "referenced_document_not_found")));
                                Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                                    I18N.AddWrapper("i18n_txt_rpt_referenced_document_identifier_not_found"), false,
                                    contextOfUse.DocumentReferenceIdRoot);
                            }
                        }
                    }
                }

                // The result uses an indirection. The result variable receives the name of a
                // second variable, its own name plus an underscore, and that second variable holds
                // the XML. For example, SaveResultTo "res" sets res to "res_" and res_ to
                // <items><item target_id="X" error_code="referenced_document_not_found"
                // /></items>.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, SaveResultTo + "_");
                    // DisableFormatting writes the XML on a single line without indentation. The
                    // XML is written only at the end of the try, so an exception leaves the result
                    // variable empty even if items were collected.
                    Extension.SetVariable(SaveResultTo + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Findings already raised before an exception stay raised. HandleError then
                // receives this check's error key.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_referenced_document_identifier_error"), ex);
            }
        }


        /// <summary>
        /// Check correctness of Document definition updates.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{F77F6DF7-D872-49D9-BA7E-6737851C04C1}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check correctness of Document definition updates",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckCorrectnessOfDocumentDefinitionUpdates(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());

            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            // The result is preset empty, as in the other XML-producing checks, and filled only
            // after both passes finish.
            Extension.SetVariable(SaveResultTo, string.Empty);

            try
            {
                // Items from both passes go into this one element in order: update problems first,
                // then documents whose missing flag is reported.
                var items = new XElement("items");

                // Updated documents: check if referenced document exists
                foreach (var documentUpdate in _submissionCache.CurrentSubmissionUnit.Documents.Where(d => d.IsUpdate))
                {
                    // The earlier definition is looked up through GetDocumentFromApplicationScope
                    // by the update's IdRoot. A null result means there is nothing to update.
                    var existingDocument = _submissionCache.GetDocumentFromApplicationScope(documentUpdate.IdRoot);

                    if (null == existingDocument)
                    {
                        items.Add(new XElement("item", new XAttribute("target_id", documentUpdate.IdRoot), new XAttribute("error_code", "updated_document_not_found")));
                        Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_not_found"), false,
                            documentUpdate.IdRoot);
                        // Skipping the title comparison avoids reading the missing document. The
                        // second pass also yields nothing for it, because its lookup returns null
                        // as well.
                        continue;
                    }

                    // A title update is flagged only when the new title equals the existing one.
                    // The comparison is ordinal and case-sensitive, so titles that differ only in
                    // case count as changed.
                    if (documentUpdate.IsTitleUpdate && existingDocument.DocumentTitle == documentUpdate.DocumentTitle)
                    {
                        // The existing document's SubmissionUnitIdFk is matched against every
                        // cached submission unit to find the sequence that holds the earlier
                        // title.
                        var sourceSubmissionUnit = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.Id == existingDocument.SubmissionUnitIdFk);
                        // If no unit matches, the text "unknown" is used as the sequence number in
                        // both the target_id and the message.
                        var sourceSubmissionSequenceNumber = sourceSubmissionUnit?.SequenceNumber ?? "unknown";
                        // The target_id joins IdRoot and sequence with a pipe. For example, IdRoot
                        // D1 whose existing definition belongs to sequence 0003 gives "D1|0003".
                        items.Add(new XElement("item", new XAttribute("target_id", $"{documentUpdate.IdRoot}|{sourceSubmissionSequenceNumber}"), new XAttribute("error_code", "updated_document_title_same")));
                        // The detailed message receives the IdRoot and sequence number. It becomes
                        // the finding's detail under the shorter title-not-changed key.
                        var errorMessage = I18N.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed_finding", documentUpdate.IdRoot, sourceSubmissionSequenceNumber);
                        Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed"), false,
                            errorMessage);
                    }
                }

                // Documents without title update flag: check if title was changed anyway
                foreach (var documentNew in _submissionCache.CurrentSubmissionUnit.Documents.Where(d => !d.IsTitleUpdate && d.DocumentTitle != null))
                {
                    // This pass covers every document without the title update flag, whether or
                    // not IsUpdate is set, as long as it carries a title. Documents with a null
                    // title are left out.
                    var existingDocument = _submissionCache.GetDocumentFromApplicationScope(documentNew.IdRoot);

                    // Only a document already defined in application scope with a different title
                    // is flagged. A document not found there passes. Neither pass yields two items
                    // for the same document: this pass excludes IsTitleUpdate documents, and
                    // documents missing in the first pass also resolve to null here.
                    if (null != existingDocument && existingDocument.DocumentTitle != documentNew.DocumentTitle)
                    {
                        items.Add(new XElement("item", new XAttribute("target_id", documentNew.IdRoot), new XAttribute("error_code", "updated_document_no_flag")));
                        Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_missing_flag"), false,
                            documentNew.IdRoot);
                    }
                }

                // The same name-plus-underscore indirection as the other checks stores the
                // combined XML of both passes.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, SaveResultTo + "_");
                    Extension.SetVariable(SaveResultTo + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // An exception in either pass ends the check; items from the first pass are then
                // not stored in the result variable.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_document_update_error"), ex);
            }
        }

        /// <summary>
        /// Check uniqueness of Submission Unit identifier.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{716945E1-B8A1-4549-93EB-F906FAA4E9AA}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Submission Unit identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_USE_GLOBAL_SCOPE,
            LicKey = "eCTD")]
        public void CheckUniquenessOfSubmissionUnitIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());
            // UseGlobalScope is resolved with a "false" fallback and passed straight to the cache
            // lookup, which decides how widely the duplicate search reaches.
            bool UseGlobalScope = Misc.BoolFromString(Extension.GetParamResolved(P_USE_GLOBAL_SCOPE, activityParams, modParams, false, "false").Trim());

            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            // The result is preset empty and filled with the variable indirection only when the
            // check completes.
            Extension.SetVariable(SaveResultTo, string.Empty);

            try
            {
                var items = new XElement("items");

                // The cache returns a single submission unit sharing the current unit's
                // SubmissionUnitIdRoot, or null when there is none. One call therefore yields zero
                // or one finding.
                var submissionUnitDuplicate = _submissionCache.GetSubmissionUnitWithSameSubmissionUnitIdRoot(UseGlobalScope);
                if (null != submissionUnitDuplicate)
                {
                    // The target_id has three pipe-separated parts: the current unit's id root,
                    // the duplicate's application identifier from the configuration, and the
                    // duplicate's sequence number. Example: "U1|APP9|0002".
                    items.Add(new XElement("item", new XAttribute("target_id", $"{_submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate)}|{submissionUnitDuplicate.SequenceNumber}"), new XAttribute("error_code", "duplicated_submission_unit_id")));
                    // The same three values fill the detailed message, so the report and the XML
                    // name the duplicate identically.
                    string errorMessage = I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate_finding", _submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate), submissionUnitDuplicate.SequenceNumber);
                    Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate"), false,
                        errorMessage);
                }

                // When a result name is given, it receives the name of the underscore variable
                // holding the XML, which is <items /> when no duplicate exists.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, SaveResultTo + "_");
                    Extension.SetVariable(SaveResultTo + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Lookup or configuration errors go to HandleError. A finding raised before the
                // failure is not undone.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_error"), ex);
            }
        }

        /// <summary>
        /// Check uniqueness of Submission identifier.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A5A0564F-0FDB-4A8C-A4CB-949754D21713}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Submission identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckUniquenessOfSubmissionRootIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());

            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            Extension.SetVariable(SaveResultTo, string.Empty);

            try
            {
                var items = new XElement("items");

                // Unlike the submission unit check, this lookup takes no scope argument. A
                // non-null unit counts as a duplicate of the current SubmissionIdRoot.
                var submissionUnitDuplicate = _submissionCache.GetSubmissionUnitWithSameSubmissionIdRoot();
                if (null != submissionUnitDuplicate)
                {
                    // Same three-part target_id as the submission unit check, but led by the
                    // current unit's SubmissionIdRoot.
                    items.Add(new XElement("item", new XAttribute("target_id", $"{_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate)}|{submissionUnitDuplicate.SequenceNumber}"), new XAttribute("error_code", "duplicated_submission_id")));
                    string errorMessage = I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_duplicate_finding", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate), submissionUnitDuplicate.SequenceNumber);
                    Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_duplicate"), false,
                        errorMessage);
                }

                // Stored through the same underscore indirection, so a consumer reads two
                // variables to reach the XML.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, SaveResultTo + "_");
                    Extension.SetVariable(SaveResultTo + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Errors carry this check's own message key, so a report can tell which uniqueness
                // check failed.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_error"), ex);
            }
        }

        /// <summary>
        /// Check uniqueness of Application identifier.
        /// </summary>
        /// <param name="rule">The Automator workflow activity to be processed.</param>
        /// <param name="modParams">Module params</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{ADE92907-890B-4982-9A95-E99B8F4F3DAE}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Application identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckUniquenessOfApplicationIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int CurrentParamIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> activityParams =
                rule.Implementations[CurrentParamIndex].ActionParameters;

            string SaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, activityParams, modParams).Trim();
            string SaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, activityParams, modParams).Trim();
            string SaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, activityParams, modParams).Trim();
            bool ReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, activityParams, modParams, false, "false").Trim());

            Extension.SetVariable(SaveSuccessTo, true);
            Extension.SetVariable(SaveErrorTo, string.Empty);
            Extension.SetVariable(SaveResultTo, string.Empty);

            try
            {
                var items = new XElement("items");

                // The duplicate is searched with GetSubmissionUnitByApplicationIdRoot, which takes
                // no arguments. Any non-null unit it returns is reported against the current
                // ApplicationIdRoot.
                var submissionUnitDuplicate = _submissionCache.GetSubmissionUnitByApplicationIdRoot();
                if (null != submissionUnitDuplicate)
                {
                    // The target_id begins with the current unit's ApplicationIdRoot, followed by
                    // the duplicate's application identifier from the configuration and its
                    // sequence number.
                    items.Add(new XElement("item", new XAttribute("target_id", $"{_submissionCache.CurrentSubmissionUnit.ApplicationIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate)}|{submissionUnitDuplicate.SequenceNumber}"), new XAttribute("error_code", "duplicated_application_id")));
                    string errorMessage = I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate_finding", _submissionCache.CurrentSubmissionUnit.ApplicationIdRoot, _submissionCacheConfiguration.GetApplicationIdentifier(submissionUnitDuplicate), submissionUnitDuplicate.SequenceNumber);
                    Extension.Finding(rule, CurrentParamIndex, SaveSuccessTo, ReportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate"), false,
                        errorMessage);
                }

                // As in the other checks, an empty result name skips storing the XML, while
                // findings were already raised above.
                if (!string.IsNullOrEmpty(SaveResultTo))
                {
                    Extension.SetVariable(SaveResultTo, SaveResultTo + "_");
                    Extension.SetVariable(SaveResultTo + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the cache or configuration is handed to HandleError with this
                // check's error key.
                Extension.HandleError(rule, CurrentParamIndex, SaveSuccessTo, SaveErrorTo, ReportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_error"), ex);
            }
        }
    }
}
