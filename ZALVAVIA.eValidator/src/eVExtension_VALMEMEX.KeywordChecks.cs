/*
 * Runs four workflow validation checks on the keywords attached to each context of use of the
 * current submission unit. Each exported check follows the same path: it resolves its action
 * parameters, resets its output variables, walks
 * `_submissionCache.CurrentSubmissionUnit.ContextOfUses`, and for each failure adds an element
 * with `target_id` and `error_code` attributes and raises a `Finding`. It then publishes the
 * collected XML through a two-step variable indirection. The allowed and required checks also load
 * a controlled-vocabulary XML file from the configured path and can narrow it to selected OIDs
 * through `GetXPathCvFilter`. Any exception inside a check is reported once through `HandleError`
 * with a check-specific message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.DMS.Objects;
using ZALVAVIA.eValidator.Failure;
using ZALVAVIA.eValidator.PropertyConfiguration;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using ZALVAVIA.eValidator.USPI;
using System.IO;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX
    {
        /// <summary>
        /// Flags context-of-use keywords whose code and code system resolve nowhere. A keyword
        /// passes if any of three sources knows it, tried in order: the controlled-vocabulary
        /// lookup, an active keyword definition in the current submission unit, or the submission
        /// cache. Only a keyword that all three reject is reported.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{D5E15EC8-7673-49F0-A244-B67C24FEAE6F}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Validate Keyword Codes",
            Parameters = P_SAVE_SUCCESS_TO + ","
                         + P_SAVE_ERROR_TO + ","
                         + P_SAVE_RESULT_TO + ","
                         + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void ValidateKeywordCodes(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Picks the rule implementation whose `ActionParameters` hold the configured values;
            // `modParams` is resolved against that set by the calls below.
            int rActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> rProParams = rule.Implementations[rActionParams].ActionParameters;

            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, rProParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, rProParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, rProParams, modParams, false).Trim();
            // Report-error mode defaults to false when the parameter is absent.
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, rProParams, modParams, "false"));

            XElement resultChild = new XElement("items");

            // Outputs are reset before any work, so values from an earlier run never remain.
            // Success starts as "true"; `Finding` and `HandleError` receive the variable name
            // later.
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, string.Empty);
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, string.Empty);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            try
            {
                // Every keyword of every context of use is checked independently, so one bad code
                // yields one finding per context of use that carries it.
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var keyword in cou.Keywords)
                    {
                        // First source: a controlled-vocabulary entry matching both the OID and
                        // the code makes the keyword valid.
                        if (_cvMappingManager.CvLookup.GetByOidAndCode(keyword.CodeSystem, keyword.Code) != null)
                            continue;

                        // Second source: a keyword definition declared in the same submission unit
                        // counts only when its status equals `COU_STATUS_ACTIVE` and both its
                        // value code and value code system match.
                        if (_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == COU_STATUS_ACTIVE
                                                                                      && kw.ValueCode == keyword.Code
                                                                                      && kw.ValueCodeSystem == keyword.CodeSystem))
                            continue;

                        // Third source: the submission cache lookup. Only a null result here
                        // produces a finding.
                        if (_submissionCache.GetKeyword(keyword.CodeSystem, keyword.Code) == null)
                        {
                            // `target_id` joins code, code system and context-of-use `IdRoot`. For
                            // example, code "A", system "S" and root "R" give "A|S|R".
                            resultChild.Add(new XElement("item",
                                new XAttribute("target_id", keyword.Code + "|" + keyword.CodeSystem + "|" + cou.IdRoot),
                                new XAttribute("error_code", "invalid_keyword_code")));

                            var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid_finding",
                                keyword.Code, keyword.CodeSystem, cou.IdRoot);
                            Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                                I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid"),
                                parameters: new[] { findingParam });
                        }
                    }
                }

                // The result variable receives the name of a second variable, and that second
                // variable receives the XML. For example, `saveResultTo` "res" yields res = "res_"
                // and res_ = "<items>…</items>". Because this step sits inside the try, an
                // exception leaves the result empty as set at the start.
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", resultChild.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups ends the whole check with a single error report;
                // findings already raised stay raised.
                Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_error"), ex);
            }
        }

        /// <summary>
        /// Reports keywords that the controlled-vocabulary file does not list for the context of
        /// use's code. Allowed entries marked "custom" are matched by keyword code; all other
        /// entries are matched by code-system OID.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{5D7BEC78-F7CC-4D3D-A1A0-BBE7804394D7}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check allowed Keywords",
            Parameters = P_USE_CV_OIDS + ","
                                       + P_SAVE_SUCCESS_TO + ","
                                       + P_SAVE_ERROR_TO + ","
                                       + P_SAVE_RESULT_TO + ","
                                       + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckAllowedKeywords(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int rActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> rProParams = rule.Implementations[rActionParams].ActionParameters;

            // Comma-separated OID list that restricts which cv elements of the file are consulted;
            // empty means all of them.
            string cvObjectIdentifiers = Extension.GetParamResolved(P_USE_CV_OIDS, rProParams, modParams, false).Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, rProParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, rProParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, rProParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, rProParams, modParams, "false"));

            XElement resultChild = new XElement("items");

            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, string.Empty);
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, string.Empty);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            try
            {
                // The file path is built from the `r_config_path` workflow variable plus a fixed
                // folder and file name. If the variable is unset, the path becomes relative.
                string pathToCvFile = Path.Combine(Extension.GetVariable("r_config_path", string.Empty), PATH_TO_CV_FOLDER, COU_CODES_WITH_KEYWORDS_XML);

                // A missing file is reported with no exception object, and the method returns at
                // once. Because of this early return the result-publishing step at the end never
                // runs, so the result variable stays empty.
                if (!File.Exists(pathToCvFile))
                {
                    Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_could_not_find", pathToCvFile), null);
                    return;
                }

                // The file is parsed once per call and reused for every context of use.
                XDocument document = XDocument.Load(pathToCvFile);
                var xPathCvFilter = GetXPathCvFilter(cvObjectIdentifiers);

                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // With filter "[oid='1.2']" and code "X" the query is
                    // //cv[oid='1.2']/item[code='X']/keywords/keyword. The filter tests an oid
                    // child element of cv, while the keyword entries carry oid as an attribute. A
                    // code with no item in the file yields no allowed keywords, so every keyword
                    // of that context of use is reported.
                    var allowedKeywords = document.XPathSelectElements("//cv" + xPathCvFilter + "/item[code='" + cou.Code + "']/keywords/keyword");

                    List<string> legacyKeywords = new List<string>();
                    List<string> customKeywords = new List<string>();
                    

                    // Each allowed entry goes into exactly one list. If the relevant attribute is
                    // missing, a null is added, and it matches nothing later.
                    foreach (var keyword in allowedKeywords)
                    {
                        if (keyword.Attribute(COU_LEAF_XML_TYPE)?.Value == "custom")
                            customKeywords.Add(keyword.Attribute(P_CODE)?.Value);
                        else
                            legacyKeywords.Add(keyword.Attribute("oid")?.Value);
                    }

                    // The branch depends on whether the keyword's code system is a known
                    // vocabulary OID. Known ones are treated as legacy keywords, and all others as
                    // custom keywords that are looked up by record.
                    foreach (var keyword in cou.Keywords)
                    {
                        // cv lookup found, but NOT for current code => invalid keyword
                        if (_cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) != null)
                        {
                            // Legacy keywords are compared by the version-stripped code system
                            // from `CodeSystemWithoutVersion`, so any version of an allowed OID
                            // passes.
                            if(!legacyKeywords.Contains(keyword.CodeSystemWithoutVersion()))
                            {
                                // The display name is the vocabulary short name, falling back to
                                // the raw code system.
                                string targetName = _cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem)?.ShortName ?? keyword.CodeSystem;
                                resultChild.Add(new XElement("item",
                                    new XAttribute("target_id", targetName + "|" + cou.IdRoot + "|" + cou.Code),
                                    new XAttribute("error_code", "keyword_not_allowed")));

                                var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding", targetName, cou.IdRoot, cou.Code);
                                Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid"),
                                    parameters: new[] { findingParam });
                            }
                        }
                        else
                        {
                            // If no record is found, the keyword cannot be matched against custom
                            // entries and is reported as not allowed.
                            var keywordRecord = GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);

                            if (keywordRecord == null || !customKeywords.Contains(keywordRecord.Code))
                            {
                                // When the record is null, nulls are passed to the lookup, and the
                                // name falls back to the keyword's raw code system.
                                string targetName = _cvMappingManager.CvLookup.GetByOidAndCode(keywordRecord?.CodeSystem, keywordRecord?.Code)?.Description ?? keyword.CodeSystem;
                                resultChild.Add(new XElement("item",
                                    new XAttribute("target_id", targetName + "|" + cou.IdRoot + "|" + cou.Code),
                                    new XAttribute("error_code", "keyword_not_allowed")));

                                var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding", targetName, cou.IdRoot, cou.Code);
                                Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid"),
                                    parameters: new[] { findingParam });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike `ValidateKeywordCodes`, the result is published after the catch, so items
                // gathered before an exception are still saved.
                Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_error"), ex);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", resultChild.ToString(SaveOptions.DisableFormatting));
            }

        }


        /// <summary>
        /// Builds an XPath predicate from a comma-separated OID list. For example, "1.2, 3.4" gives
        /// "[oid='1.2' or oid='3.4']": empty entries are dropped and the others are trimmed. A null
        /// or empty list gives an empty string, so callers select every cv element.
        /// </summary>
        private string GetXPathCvFilter(string cvObjectIdentifiers)
        {
            string xpath = string.Empty;

            if (!string.IsNullOrEmpty(cvObjectIdentifiers))
            {
                xpath = "["
                        + string.Join(" or ", cvObjectIdentifiers.Split(new[]
                        {
                            ','
                        }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(oid => "oid='" + oid.Trim() + "'"))
                        + "]";
            }
            return xpath;
        }

        /// <summary>
        /// Reports keywords that the controlled-vocabulary file marks `required='true'` for a
        /// context of use's code but that the context of use does not carry. Custom requirements
        /// are checked by keyword code, and legacy ones by version-stripped code-system OID.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{2C929836-0D4A-4F9C-93E2-66DB6A36CB78}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check required Keywords",
            Parameters = P_USE_CV_OIDS + ","
                                       + P_SAVE_SUCCESS_TO + ","
                                       + P_SAVE_ERROR_TO + ","
                                       + P_SAVE_RESULT_TO + ","
                                       + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckRequiredKeywords(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int rActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> rProParams = rule.Implementations[rActionParams].ActionParameters;

            string cvObjectIdentifiers = Extension.GetParamResolved(P_USE_CV_OIDS, rProParams, modParams, false).Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, rProParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, rProParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, rProParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, rProParams, modParams, "false"));

            XElement resultChild = new XElement("item");

            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, string.Empty);
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, string.Empty);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            try
            {
                // Same file location and missing-file handling as in `CheckAllowedKeywords`,
                // including the early return that skips result publishing.
                string pathToCvFile = Path.Combine(
                    Extension.GetVariable("r_config_path", string.Empty),
                    PATH_TO_CV_FOLDER,
                    COU_CODES_WITH_KEYWORDS_XML);

                if (!File.Exists(pathToCvFile))
                {
                    Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_could_not_find", pathToCvFile), null);
                    return;
                }

                XDocument document = XDocument.Load(pathToCvFile);
                var xPathCvFilter = GetXPathCvFilter(cvObjectIdentifiers);

                var cous = _submissionCache.CurrentSubmissionUnit.ContextOfUses;

                foreach (var cou in cous)
                {
                    // `ResolveCoUKeywords` returns two keyword collections. The first is searched
                    // by `Code` for custom requirements, and the second by version-stripped code
                    // system for legacy requirements.
                    var (couKeywords, couKeywordsWithoutVersion) = ResolveCoUKeywords(cou.Keywords);

                    // Same query as in `CheckAllowedKeywords`, narrowed to entries with a
                    // `required` attribute exactly equal to "true".
                    var requiredKeywords = document.XPathSelectElements($"//cv{xPathCvFilter}/item[code='{cou.Code}']/keywords/keyword[@required='true']");

                    foreach (var requiredKeyword in requiredKeywords)
                    {
                        string requiredKeywordCode = requiredKeyword.Attribute(P_CODE)?.Value;
                        string missingErrorCode;
                        string targetName;

                        // custom keyword
                        if (requiredKeyword.Attribute(COU_LEAF_XML_TYPE)?.Value == "custom")
                        {
                            // A custom requirement is met when any resolved keyword has the same
                            // code, whatever its code system.
                            if (couKeywords.Select(kw => kw.Code).Contains(requiredKeywordCode))
                                continue;

                            missingErrorCode = "custom_required_keyword_not_found";
                            // The name is the description of the first vocabulary entry with that
                            // code in any code system, falling back to the required code itself.
                            targetName = _cvMappingManager.CvLookup.GetAllEntries()
                                             ?.FirstOrDefault(e => e.Code.Equals(requiredKeywordCode))
                                             ?.Description
                                         ?? requiredKeywordCode;
                        }

                        // legacy keyword
                        else
                        {
                            string requiredKeywordCodeSystem = requiredKeyword.Attribute("oid")?.Value;

                            // A legacy requirement without an oid attribute is skipped silently
                            // rather than reported.
                            if (string.IsNullOrEmpty(requiredKeywordCodeSystem))
                                continue;

                            // A legacy requirement is met by any keyword whose version-stripped
                            // code system equals the required OID.
                            if (couKeywordsWithoutVersion.Select(kw => kw.CodeSystemWithoutVersion()).Contains(requiredKeywordCodeSystem))
                                continue;

                            missingErrorCode = "required_keyword_not_found";
                            // The name comes from the first vocabulary entry whose OID starts with
                            // the required one, falling back to the OID itself.
                            targetName = _cvMappingManager.CvLookup.GetByOidStart(requiredKeywordCodeSystem)?.FirstOrDefault()?.ShortName
                                         ?? requiredKeywordCodeSystem;
                        }

                        // Output error
                        if (!string.IsNullOrEmpty(missingErrorCode))
                        {
                            // In this check `target_id` orders name, context-of-use code, then
                            // `IdRoot`; the other checks put `IdRoot` before the code.
                            resultChild.Add(new XElement("item",
                                new XAttribute("target_id", targetName + "|" + cou.Code + "|" + cou.IdRoot),
                                new XAttribute("error_code", missingErrorCode)));

                            // The finding parameters use the order name, `IdRoot`, code, as the
                            // other checks do.
                            var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing_finding",
                                targetName, cou.IdRoot, cou.Code);

                            Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                                I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing"),
                                parameters: new[] { findingParam });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_error"), ex);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", resultChild.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Reports keywords that appear more than once within a single context of use. Duplicates
        /// are detected separately by keyword code and by version-stripped code system, so one
        /// keyword pair can trigger two findings.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{0D3D24F9-5E74-4F48-9AD1-3699B3B6D6B4}",
            Category = "VALMEMEX (eCTD 4.0)",
            Subject = "General",
            Check = "Check if provided Keywords exist only once",
            Parameters = P_SAVE_SUCCESS_TO + ","
                                           + P_SAVE_ERROR_TO + ","
                                           + P_SAVE_RESULT_TO + ","
                                           + P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckKeywordsProvidedOnce(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int rActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> rProParams = rule.Implementations[rActionParams].ActionParameters;

            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, rProParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, rProParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, rProParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, rProParams, modParams, "false"));

            XElement resultChild = new XElement("items");

            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, string.Empty);
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, string.Empty);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            try
            {
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    var (couKeywords, couKeywordsWithoutVersion) = ResolveCoUKeywords(cou.Keywords);
                    // Grouping by code keeps one representative per duplicated code. For example,
                    // codes A, A, A, B give one finding for A and none for B.
                    var duplicateKeywordsRaw = couKeywords.GroupBy(kw => kw.Code)
                        .Where(kw => kw.Count() > 1)
                        .Select(kw => kw.First());

                    // Two keywords whose code systems differ only in the part that
                    // `CodeSystemWithoutVersion` removes count as duplicates here.
                    var duplicateKeywordsLegacy = couKeywordsWithoutVersion.GroupBy(kw => kw.CodeSystemWithoutVersion())
                        .Where(kw => kw.Count() > 1)
                        .Select(kw => kw.First());

                    foreach (var duplicateKeyword in duplicateKeywordsRaw)
                    {
                        // The name is the vocabulary description for the representative's code
                        // system and code, falling back to its code.
                        string targetName = _cvMappingManager.CvLookup.GetByOidAndCode(duplicateKeyword.CodeSystem, duplicateKeyword.Code)?.Description ?? duplicateKeyword.Code;
                        resultChild.Add(new XElement("item",
                            new XAttribute("target_id", targetName + "|" + cou.IdRoot + "|" + cou.Code),
                            new XAttribute("error_code", "keyword_cou_duplicate")));

                        var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding", targetName, cou.IdRoot, cou.Code);
                        Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                            I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"),
                            parameters: new[] { findingParam });
                    }

                    foreach (var duplicateKeyword in duplicateKeywordsLegacy)
                    {
                        // The name uses the representative's full code system for the lookup,
                        // falling back to that raw code system.
                        string targetName = _cvMappingManager.CvLookup.GetByOid(duplicateKeyword.CodeSystem)?.ShortName ?? duplicateKeyword.CodeSystem;
                        resultChild.Add(new XElement("item",
                            new XAttribute("target_id", targetName + "|" + cou.IdRoot + "|" + cou.Code),
                            new XAttribute("error_code", "keyword_cou_duplicate")));

                        var findingParam = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding", targetName, cou.IdRoot, cou.Code);
                        Extension.Finding(rule, rActionParams, saveSuccessTo, reportError,
                            I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"),
                            parameters: new[] { findingParam });
                    }
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, rActionParams, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_error"), ex);
            }

            // The result is published even after an exception, carrying whatever duplicates were
            // found before it.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", resultChild.ToString(SaveOptions.DisableFormatting));
            }
        }

    }
}
