/*
 * Five workflow actions for eCTD 4.0 submissions, each reading the shared submission cache and
 * writing an XML result into workflow variables. Every action follows the same steps: resolve its
 * parameters from the rule's chosen implementation and the modifier parameters, reset the output
 * variables, build an XElement inside a try block, and pass any exception to Extension.HandleError
 * with an action-specific message key. Two actions are checks that also raise findings through
 * Extension.Finding: the promotional contact check and the keyword code system check. The other
 * three are lookups that return a sequence summary, document details, or the status of a leaf or
 * context of use.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX
    {
        #region Public Methods

        /// <summary>
        /// Looks through the contacts of every cached submission unit, plus the current one, for
        /// the contact code "us_submission_contact_type_4". When no unit has it, the action adds
        /// one item and raises one finding, both keyed by the current unit's application
        /// identifier. When the code is found, the result is an empty items element.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{FC214F12-B671-48C6-8462-4CD837B9724F}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "FDA",
            Check = "Check if promotional labeling and advertising regulatory contact has been provided",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckPromotionalRegulatoryContact(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            #region Boilerplate

            // The index selects which of the rule's implementations supplies the action
            // parameters. The same index is passed to Finding and HandleError so that those calls
            // refer to the same implementation.
            int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

            // The three output parameters are variable names, trimmed so that stray whitespace
            // does not become part of a name.
            string saveSuccessToParam = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorToParam = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string saveResultToParam = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            // When no report-error value is given, the parameter resolves to "false".
            bool reportErrorParam = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, defaultValue: "false").Trim());

            // The outputs are preset before the try block so they already hold defaults if the
            // check fails part way through. Success starts as true, and its variable name is
            // handed to Finding and HandleError later.
            Extension.SetVariable(saveSuccessToParam, true);
            Extension.SetVariable(saveErrorToParam, string.Empty);
            Extension.SetVariable(saveResultToParam, string.Empty);

            #endregion Boilerplate
            try
            {
                XElement items = new XElement("items");
                var submissionUnits = _submissionCache.GetSubmissionUnits();
                // Append is lazy, so the current unit is added to the enumeration at query time.
                // If the cache list already contains the current unit, the duplicate does not
                // change the All test below.
                submissionUnits = submissionUnits.Append(_submissionCache.CurrentSubmissionUnit);
                var contacts = submissionUnits.SelectMany(submissionUnit => submissionUnit.Contacts);
                // All returns true on an empty sequence. Units with no contacts at all therefore
                // count as missing the promotional contact.
                var promotionalContactIsMissing = contacts.All(c => c.Code != "us_submission_contact_type_4");

                if (promotionalContactIsMissing)
                {
                    // Only one item is produced, targeting the current unit's application, however
                    // many units were searched.
                    items.Add(new XElement("item",
                        new XAttribute("target_id", _submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit)),
                        new XAttribute("error_code", "promotional_contact_not_found")
                        ));

                    // The application identifier is passed as an argument to the finding text, so
                    // the report names the application concerned.
                    var promotionalContactExtraInformations = I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found_finding", _submissionCacheConfiguration.GetApplicationIdentifier(_submissionCache.CurrentSubmissionUnit));

                    Extension.Finding(
                            rule,
                            actionParamsIndex,
                            saveSuccessToParam,
                            reportErrorParam,
                            I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found"),
                            messages: new[] { promotionalContactExtraInformations }
                        );
                }

                // The result is stored indirectly. The result variable holds the name of a second
                // variable, and that second variable holds the XML. Example: with result parameter
                // "res", res is set to "res_" and res_ is set to "<items />" when nothing was
                // found. When no result name is configured, the XML is discarded.
                if (!string.IsNullOrEmpty(saveResultToParam))
                {
                    Extension.SetVariable(saveResultToParam, saveResultToParam + "_");
                    Extension.SetVariable(saveResultToParam + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block ends up here, so one failed cache lookup produces
                // an error report instead of a partial result.
                Extension.HandleError(rule, actionParamsIndex, saveSuccessToParam, saveErrorToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_error"), ex);
            }
        }

        /// <summary>
        /// Lists the current submission unit together with the units that share its submission id
        /// root and extension. The units are ordered numerically by sequence number, and each one
        /// becomes an item carrying its type codes, identifiers and schema version.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{72E6E459-43B1-435E-B8E1-0D48BD6B5534}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Get Regulatory Activity Summary",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_INCLUDE_FOLLOWING_SEQUENCES,
            LicKey = "eCTD")]
        public void GetRegulatoryActivitySummary(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            #region Boilerplate

            int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

            string saveSuccessToParam = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorToParam = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string saveResultToParam = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            bool reportErrorParam = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, defaultValue: "false").Trim());
            // This parameter has no default passed, so what an unset value gives depends on
            // BoolFromString. The flag is only forwarded to the cache query.
            bool includeFollowingSequences = Misc.BoolFromString(Extension.GetParamResolved(P_INCLUDE_FOLLOWING_SEQUENCES, actionParams, modParams).Trim());

            Extension.SetVariable(saveSuccessToParam, true);
            Extension.SetVariable(saveErrorToParam, string.Empty);
            Extension.SetVariable(saveResultToParam, string.Empty);

            #endregion Boilerplate
            try
            {
                XElement items = new XElement("items");
                // int.Parse sorts by numeric value rather than by text. For example, sequences "9"
                // and "10" come out as 9 then 10, while a string sort would put "10" first. A
                // sequence number that is not numeric makes int.Parse throw, which goes to
                // HandleError.
                var submissionUnits = _submissionCache.GetSubmissionUnits(_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, _submissionCache.CurrentSubmissionUnit.SubmissionIdExtension, includeFollowingSequences)
                    .Append(_submissionCache.CurrentSubmissionUnit)
                    .OrderBy(submissionUnit => int.Parse(submissionUnit.SequenceNumber));
                // Each unit yields exactly one item. If the cache query also returns the current
                // unit, it appears twice.
                foreach (var submissionUnit in submissionUnits)
                {
                    items.Add(new XElement("item",
                        new XElement("application_type_code", submissionUnit.ApplicationCode),
                        new XElement("submission_unit_type_code", submissionUnit.SubmissionUnitCode),
                        new XElement("submission_type_code", submissionUnit.SubmissionCode),
                        new XElement("sequence_number", submissionUnit.SequenceNumber),
                        new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
                        new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
                        new XElement("schema_version", submissionUnit.SchemaVersion)
                        ));

                }
                // Same indirect storage as the other actions. The result variable receives the
                // name of the "_" variable, which holds the unformatted items XML.
                if (!string.IsNullOrEmpty(saveResultToParam))
                {
                    Extension.SetVariable(saveResultToParam, saveResultToParam + "_");
                    Extension.SetVariable(saveResultToParam + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessToParam, saveErrorToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_get_regulatory_activity_summary_error"), ex);
            }
        }

        /// <summary>
        /// Resolves a document id to its path, owning submission unit, and display metadata. Title,
        /// language and description come from the application-scope document when one exists,
        /// otherwise from the document itself. An unknown id yields an empty document element
        /// instead of an error.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{0F8B95C6-57A7-42A5-BB85-A70A50355F78}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Get Document Details",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_DOCUMENT_ID,
            LicKey = "eCTD")]
        public void GetDocumentDetails(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            #region Boilerplate

            int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

            string saveSuccessToParam = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorToParam = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string saveResultToParam = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            bool reportErrorParam = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, defaultValue: "false").Trim());
            // The document id is used exactly as given after trimming. It is matched first through
            // the cache and then against IdRoot in the current unit.
            string documentId = Extension.GetParamResolved(P_DOCUMENT_ID, actionParams, modParams)
                .Trim();

            Extension.SetVariable(saveSuccessToParam, true);
            Extension.SetVariable(saveErrorToParam, string.Empty);
            Extension.SetVariable(saveResultToParam, string.Empty);

            #endregion Boilerplate
            try
            {
                // A null result sends the lookup to the current submission unit. There, the first
                // document whose IdRoot matches and which is not an update is taken, and it also
                // serves as its own supporting document.
                var document = _submissionCache.GetDocument(documentId);
                SubmissionCache.Models.SubmissionUnit submissionUnit;

                SubmissionCache.Models.Document supportingDocument;
                if (document == null)
                {
                    document = _submissionCache.CurrentSubmissionUnit.Documents.FirstOrDefault(d => d.IdRoot == documentId && !d.IsUpdate);
                    supportingDocument = document;
                    submissionUnit = _submissionCache.CurrentSubmissionUnit;
                }
                else
                {
                    // A document found in the cache is tied to its unit through its foreign key.
                    // Its descriptive fields are then taken from the application-scope entry, so a
                    // later update can supply newer metadata.
                    submissionUnit = _submissionCache.GetSubmissionUnit(document.SubmissionUnitIdFk);
                    supportingDocument = _submissionCache.GetDocumentFromApplicationScope(documentId);
                }

                var items = new XElement("document");

                if (document != null)
                {
                    // The document reference is resolved relative to the folder that contains the
                    // submission unit's file. If that folder is empty, full_path stays null and
                    // the full_path element is written without content.
                    string sequenceFolder = Path.GetDirectoryName(submissionUnit.Path);
                    string full_path = (string.IsNullOrEmpty(sequenceFolder) ? null : Path.GetFullPath(Path.Combine(sequenceFolder, document.DocumentTextReferenceValue)));
                    // The null-conditional makes a null path compare as false. Only resolved paths
                    // longer than 256 characters receive the long path prefix.
                    if (full_path?.Length > 256)
                    {
                        full_path = IO.AddLongPathPrefix(full_path);
                    }
                    items.Add(
                        new XElement("full_path", full_path),
                        new XElement("application_id_root", submissionUnit.ApplicationIdRoot),
                        new XElement("application_id_extension", submissionUnit.ApplicationIdExtension),
                        new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
                        new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
                        new XElement("application_type_code", submissionUnit.ApplicationCode),
                        new XElement("sequence_number", submissionUnit.SequenceNumber),
                        new XElement("title", supportingDocument?.DocumentTitle ?? document.DocumentTitle),
                        new XElement("language", supportingDocument?.DocumentTextLanguage ?? document.DocumentTextLanguage),
                        new XElement("description", supportingDocument?.DocumentTextDescriptionValue ?? document.DocumentTextDescriptionValue));
                }

                if (!string.IsNullOrEmpty(saveResultToParam))
                {
                    Extension.SetVariable(saveResultToParam, saveResultToParam + "_");
                    Extension.SetVariable(saveResultToParam + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessToParam, saveErrorToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_get_document_details_error"), ex);
            }
        }

        /// <summary>
        /// Reports whether an id names an active, suspended or obsolete context of use. The id is
        /// first looked up directly as a context of use. If that fails and forward compatibility is
        /// allowed, the id is read as a legacy leaf reference. The output gives the status, the id
        /// that caused it, and the sequence in which that happened. If no status can be decided,
        /// the root element is empty.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{5129EAC6-AA2F-4941-BE0B-7813A55F6C73}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Get Leaf or Context Of Use",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + "id",
            LicKey = "eCTD")]
        public void GetLeafOrContextOfUse(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            #region Boilerplate

            int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

            string saveSuccessToParam = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorToParam = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string saveResultToParam = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            bool reportErrorParam = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, defaultValue: "false").Trim());
            // The parameter name "id" is written literally here and in the attribute's parameter
            // list.
            string searchedId = Extension.GetParamResolved("id", actionParams, modParams).Trim();

            Extension.SetVariable(saveSuccessToParam, true);
            Extension.SetVariable(saveErrorToParam, string.Empty);
            Extension.SetVariable(saveResultToParam, string.Empty);

            #endregion Boilerplate
            try
            {
                XElement items = new XElement("root");
                string type = string.Empty;
                string status = string.Empty;
                string causedById = string.Empty;
                SubmissionCache.Models.SubmissionUnit submissionUnit = null;

                // Only the first context of use with a matching IdRoot is examined.
                var actualCou = _submissionCache.GetContextOfUses().FirstOrDefault(c => c.IdRoot == searchedId);
                if (actualCou != null)
                {
                    type = "Context of Use";
                    // Suspension is tested before replacement, so a suspended context of use is
                    // reported as suspended even if a replacement also exists.
                    if (actualCou.StatusCode?.Equals(COU_STATUS_SUSPENDED) == true)
                    {
                        status = COU_STATUS_SUSPENDED;
                        causedById = actualCou.IdRoot;
                        submissionUnit = _submissionCache.GetSubmissionUnit(actualCou.SubmissionUnitIdFk);
                    }
                    else
                    {
                        // A context of use that is not suspended becomes obsolete when another one
                        // replaces it. The id and sequence reported are the replacing one's, not
                        // the searched one's.
                        var replaceCou = _submissionCache.GetContextOfUseReplacement(searchedId);
                        if (replaceCou != null)
                        {
                            status = COU_STATUS_OBSOLETE;
                            causedById = replaceCou.IdRoot;
                            submissionUnit = _submissionCache.GetSubmissionUnit(replaceCou.SubmissionUnitIdFk);
                        }
                        else if (actualCou.StatusCode?.Equals(COU_STATUS_ACTIVE) == true)
                        {
                            status = COU_STATUS_ACTIVE;
                            causedById = actualCou.IdRoot;
                            submissionUnit = _submissionCache.GetSubmissionUnit(actualCou.SubmissionUnitIdFk);
                        }
                    }
                }
                else if (_submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit))
                {
                    // The searched id is parsed as a legacy reference relative to the current
                    // unit's path. Only the leaf id, the sequence and the document type are kept.
                    GetDataFromLegacyReference(searchedId, _submissionCache.CurrentSubmissionUnit.Path, out string leafId, out _, out _, out _,
                        out string sequence, out string docType, out _);
                    // Removing "-regional" turns the document type into a section prefix. The leaf
                    // is accepted only if its Section starts with that prefix.
                    string sectionPrefix = docType?.Replace("-regional", string.Empty);

                    SubmissionCache.Models.Leaf relatedLeaf = null;
                    if (!string.IsNullOrEmpty(sectionPrefix))
                    {
                        // The leaf is looked up only in the cached unit whose sequence number
                        // equals the parsed sequence. If no unit matches, relatedLeaf stays null
                        // and no status is set.
                        var submissionUnitWithComplexKeyword = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.SequenceNumber.Equals(sequence));
                        relatedLeaf = submissionUnitWithComplexKeyword?.Leafs.FirstOrDefault(l => l.LeafId == leafId && (l.Section?.StartsWith(sectionPrefix) == true));
                    }

                    if (relatedLeaf != null)
                    {
                        type = "Context of Use";
                        // Candidates are gathered by suffix match on the leaf id. A context of use
                        // qualifies through its own IdExtension or through any id it replaces. A
                        // leaf qualifies through its ModifiedFile.
                        var cous = _submissionCache.GetContextOfUses().Where(c => c.IdExtension?.EndsWith(leafId) == true || c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(leafId) == true)).ToArray();
                        var leafs = _submissionCache.GetLeafs().Where(l => l.ModifiedFile?.EndsWith(leafId) == true).ToArray();

                        // A delete operation on the leaf itself marks it suspended within its own
                        // unit, before any later modification is checked.
                        if (relatedLeaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) == true)// found in this SU : nominal delete case
                        {
                            status = COU_STATUS_SUSPENDED;
                            causedById = relatedLeaf.LeafId;
                            submissionUnit = _submissionCache.GetSubmissionUnit(relatedLeaf.SubmissionUnitIdFk);
                        }
                        else if (IsLeafAlreadyModified(relatedLeaf, cous.Where(c => !string.IsNullOrEmpty(c.IdExtension) && c.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) == true).ToArray(),
                            leafs.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) == true).ToArray(),
                            out var suCou, out string causedCouId, isSuspended: true))
                        {
                            status = COU_STATUS_SUSPENDED;
                            causedById = causedCouId;
                            submissionUnit = suCou;
                        }
                        else if (IsLeafAlreadyModified(relatedLeaf, cous.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(),
                            leafs.Where(l => l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) == true || l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) == true).ToArray(),
                            out var suCou2, out string causedCouId2, isSuspended: false))
                        {
                            status = COU_STATUS_OBSOLETE;
                            causedById = causedCouId2;
                            submissionUnit = suCou2;
                        }
                        else if (new string[] { "new", "append", "replace" }.Contains(relatedLeaf.Operation ?? ""))
                        {
                            status = COU_STATUS_ACTIVE;
                            causedById = relatedLeaf.LeafId;
                            submissionUnit = _submissionCache.GetSubmissionUnit(relatedLeaf.SubmissionUnitIdFk);
                        }
                    }
                }

                // An empty status means the id could not be resolved. In that case nothing is
                // added and the result is "<root />".
                if (!string.IsNullOrEmpty(status))
                {
                    items.Add(
                        new XElement("item",
                        new XAttribute("id", searchedId),
                        new XAttribute(COU_LEAF_XML_TYPE, type),
                        new XAttribute(COU_LEAF_XML_STATUS, status),
                        new XAttribute(COU_LEAF_XML_CAUSED_BY_ID, causedById),
                        new XAttribute(COU_LEAF_XML_CAUSED_IN_SEQUENCE, submissionUnit?.SequenceNumber ?? string.Empty)
                    ));
                }

                if (!string.IsNullOrEmpty(saveResultToParam))
                {
                    Extension.SetVariable(saveResultToParam, saveResultToParam + "_");
                    Extension.SetVariable(saveResultToParam + "_", items.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessToParam, saveErrorToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_get_leaf_cou_error"), ex);
            }
        }

        /// <summary>
        /// Checks every keyword in the current unit's contexts of use and flags its code system as
        /// invalid when no source recognises it. Each invalid keyword adds one item and raises one
        /// finding.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{1ACD0643-6B36-48AD-BF96-10D0A845EE39}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Validate Keyword Code Systems",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void ValidateKeywordCodeSystems(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            #region Boilerplate

            int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

            // Get global variables.
            string saveSuccessToParam = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string saveErrorToParam = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string saveResultToParam = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            // Unlike the other actions, the report-error value is read with GetParam and is not
            // trimmed before it is converted.
            bool reportErrorParam = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false"));
            #endregion Boilerplate

            // The findings element is built outside the try block, so an exception still leaves it
            // available, but it is not written in that case.
            var findings = new XElement("items");

            // Here each output is reset only when its variable name is set. Success is stored as
            // the string "true" rather than as a boolean.
            if (!string.IsNullOrEmpty(saveResultToParam))
                Extension.SetVariable(saveResultToParam, string.Empty);

            if (!string.IsNullOrEmpty(saveErrorToParam))
                Extension.SetVariable(saveErrorToParam, string.Empty);

            if (!string.IsNullOrEmpty(saveSuccessToParam))
                Extension.SetVariable(saveSuccessToParam, true.ToString().ToLowerInvariant());

            try
            {
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var keyword in cou.Keywords)
                    {
                        // A code system is invalid only if all three tests fail: it is unknown to
                        // the controlled vocabulary lookup by OID, it is not the code system of an
                        // active keyword in the current unit, and the cache holds no keywords for
                        // it. Because of &&, the later lookups run only when the earlier ones
                        // fail.
                        if (_cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) == null
                            && !_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == COU_STATUS_ACTIVE && kw.ValueCodeSystem == keyword.CodeSystem)
                            && _submissionCache.GetKeywords(keyword.CodeSystem).Length == 0)
                        {
                            // The target id joins the code system and the context of use IdRoot
                            // with "|". For example, code system "A" in context of use "B" gives
                            // "A|B". A repeated keyword produces repeated items.
                            findings.Add(new XElement("item",
                                new XAttribute("target_id", keyword.CodeSystem + "|" + cou.IdRoot),
                                new XAttribute("error_code", "invalid_keyword_codesystem")
                                    ));
                            var faultyInformations = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid_finding", keyword.CodeSystem, cou.IdRoot);

                            Extension.Finding(rule, actionParamsIndex, saveSuccessToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid"),
                                messages: new[] { faultyInformations });
                        }
                    }
                }

                // The result is stored through the same name indirection as the other actions.
                // With no findings, the stored XML is "<items />".
                if (!string.IsNullOrEmpty(saveResultToParam))
                {
                    Extension.SetVariable(saveResultToParam, saveResultToParam + "_");
                    Extension.SetVariable(saveResultToParam + "_", findings.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessToParam, saveErrorToParam, reportErrorParam, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_error"), ex);
            }
        }

        #endregion Public Methods
    }
}
