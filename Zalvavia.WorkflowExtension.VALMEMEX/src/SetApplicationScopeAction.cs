/*
 * Workflow actions that prepare and then check the submission scope for eCTD 4.0 processing.
 * SetApplicationScopeAction resolves its parameters and clears the current submission unit. It
 * builds a SubmissionUnit for the region and application and may load the list of already imported
 * sequence numbers from test XML, a validSequences.xml file, a custom endpoint or the repository
 * connection. It hands all of this to the submission cache and then loads the CV mappings. The two
 * validation actions walk the current unit's contexts of use and report keywords whose code, or
 * whose code system, matches neither the CV lookup nor any keyword the unit or cache already
 * knows. Both validators read CvLookup, which throws until InitializeCvMappingXml has cached a
 * lookup on that manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Text.Json;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    /// <summary>
    /// Sets the success variable to false first and to true only at the very end, so every failure
    /// path leaves it false, and reports errors through HandleError.
    /// </summary>
    public class SetApplicationScopeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<SetApplicationScopeAction> _logger;
        private readonly IConnectionManager _connectionManager;
        private readonly ICvMappingManager _cvMappingManager;
        private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
        private readonly ISubmissionCache _submissionCache;
        /// <summary>
        /// Parameter names the engine passes to this action; "ovewrite_sequence_based_on" must stay
        /// spelled as here because Execute reads it under the same key.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "region", "application_number", "application_type", "application_root_id", "save_success_to", "save_error_to", "report_error", "ignore_import_attribute", "submission_root_id", "cv_folder_paths", "skip_cv_xml_creation", "ovewrite_sequence_based_on", "is_staging_context", "include_cv_items_with_empty_status" };

        public SetApplicationScopeAction(IWorkflowEngine engine, ILogger<SetApplicationScopeAction> logger ,IConnectionManager connectionManager, ICvMappingManager cvMappingManager, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache)
        {
            _engine = engine;
            _logger = logger;
            _connectionManager = connectionManager;
            _cvMappingManager = cvMappingManager;
            _submissionCacheConfiguration = submissionCacheConfiguration;
            _submissionCache = submissionCache;
        }

        public string Id =>  ActionIds.SetApplicationScope.ToString();
        public string Category => "VALMEMEX (eCTD 4.0)";
        public string Subject => "General";
        public string Name =>  "Set Application Scope";
        public string LicenseKey =>  "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xmlFile = parameters.GetParameterResolved("xml_file", escape: false);
            var region = parameters.GetParameterResolved("region", escape: false);
            var appNumber = parameters.GetParameterResolved("application_number", escape: false);
            var appType = parameters.GetParameterResolved("application_type", escape: false);
            var appRootId = parameters.GetParameterResolved("application_root_id", escape: false);
            var submissionRootId = parameters.GetParameterResolved("submission_root_id", escape: false);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", escape:false);
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", escape:false);
            // Boolean flags default to "false" when the parameter is absent, and BoolFromString
            // turns the resolved text into a bool.
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            var mockValidSequencesXml = parameters.GetParameterResolved("mock_valid_sequences_xml", escape: false); // Doesn't need to be passed from the ActionProcessor, but is used when testing
            var ignoreImportAttribute = _engine.BoolFromString(parameters.GetParameterResolved("ignore_import_attribute", defaultValue: "false"));
            // A '|'-separated list that is split only at the end of Execute; it is required, and
            // an empty value makes the action fail.
            var cvFolderPaths = parameters.GetParameterResolved("cv_folder_paths");
            var skipCvXmlCreation = _engine.BoolFromString(parameters.GetParameterResolved("skip_cv_xml_creation", defaultValue: "false"));
            var overwriteSequenceBasedOn = parameters.GetParameterResolved("ovewrite_sequence_based_on");
            var isStagingContext = _engine.BoolFromString(parameters.GetParameterResolved("is_staging_context", defaultValue: "false"));
            var includeCvItemsWithEmptyStatus = _engine.BoolFromString(parameters.GetParameterResolved("include_cv_items_with_empty_status", defaultValue: "false"));

            // Outcome variables are reset before any work, so a run that stops early never leaves
            // the previous run's values behind.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, false);
            }
            if(!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo,string.Empty);
            }
            if (string.IsNullOrEmpty(region))
            {
                // An empty region falls back to "US" before the region settings are looked up.
                region = "US";
            }
            
            // Called before anything that can throw, so the current unit is reset even when
            // setting the scope later fails.
            _submissionCache.ResetCurrentSubmissionUnit();

            // r_app_path is the application folder; r_enforce_altroot defaults to false and is
            // only passed on to SetApplicationScope.
            var xmlFilePath = _engine.GetVariable<string>("r_app_path", string.Empty);
            var alternativeRootPath = _engine.GetVariable<string>("r_alternative_root_paths", string.Empty);
            var enforceAlternativeRootPath = _engine.BoolFromString(_engine.GetVariable<string>("r_enforce_altroot", bool.FalseString));

            // if the selected path is different from the alternative root directory and the current active app-entity type and number is in the alt path, then ore select from alt-path
            if (!string.IsNullOrEmpty(alternativeRootPath))
            {
                // Example: with r_app_path "C:\apps\NDA123" and alternative root "D:\alt", appDir
                // is "NDA123", and if "D:\alt\NDA123" exists it becomes the alternative root; an
                // alternative root that already ends in "NDA123" is left as it is.
                var appDir = new DirectoryInfo(xmlFilePath).Name;
                var altRootDir = new DirectoryInfo(alternativeRootPath).Name;
                if (!altRootDir.Equals(appDir))
                {
                    if (Directory.Exists(Path.Combine(alternativeRootPath, appDir)))
                    {
                        alternativeRootPath = Path.Combine(alternativeRootPath, appDir);
                    }
                }
            }
            
            // An empty submission_root_id becomes null, so the SubmissionUnit and
            // SetApplicationScope both see one form for "not given".
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;
            try
            {
                // The SubmissionUnit is built with no legacy activity reference; that reference is
                // derived from the unit on the next line and passed separately to
                // SetApplicationScope.
                var submissions = new SubmissionUnit(engine: _engine, regionSettings: _submissionCacheConfiguration.GetRegionSettings(region), applicationNumber: appNumber, applicationType: appType, applicationRootId: appRootId, submissionRootId: submissionRootId, legacyRegulatoryActivityReference: null, submissionUnitPath: xmlFile);
                
                var submissionOperationReference = _submissionCacheConfiguration.GetLegacyRegulatoryActivityReference(submissionUnit: submissions, submissionRootId: submissionRootId);

                // Defaults to "all". Only "imported", "file" or "endpoint" in any casing, or a
                // non-empty mock XML string, make the action load an imported sequence list; every
                // other value passes null.
                var submissionCacheSequences = _engine.GetVariable<string>("r_submission_cache_sequences", "all");
                var isRSubmissionCacheSequencesFile = submissionCacheSequences.Equals("file", System.StringComparison.InvariantCultureIgnoreCase);
                var isRSubmissionCacheSeqEndpoint = submissionCacheSequences.Equals("endpoint", System.StringComparison.InvariantCultureIgnoreCase);
                             

                if (submissionCacheSequences.Equals("imported", System.StringComparison.InvariantCultureIgnoreCase) ||
                    isRSubmissionCacheSequencesFile || isRSubmissionCacheSeqEndpoint || !string.IsNullOrEmpty(mockValidSequencesXml))
                {
                    Dictionary<int, string> importedSequences;
                    try
                    {
                        var importedSequencesXml = default(XmlDocument);

                        // Mock XML takes priority over every source; if it does not parse, the XML
                        // is null and so is the sequence map, exactly as in a run that loads
                        // nothing.
                        if (!string.IsNullOrEmpty(mockValidSequencesXml))
                        {
                            try
                            {
                                importedSequencesXml = new XmlDocument();
                                importedSequencesXml.LoadXml(mockValidSequencesXml);
                            }
                            catch (Exception)
                            {
                                importedSequencesXml = null;
                            }
                        }
                        else if (_submissionCache.GetApplicationTypeAndNumberFolderName(submissions.Path, submissions.IsPrimary, submissions.ApplicationCode, submissions.ApplicationIdExtension, out var applicationPath))
                        {
                            // Reached only when the cache can name the application's folder;
                            // otherwise the XML stays null and so does the sequence map.
                            if (isRSubmissionCacheSequencesFile)
                            {
                                try
                                {
                                    // Looks next to the application folder: first in the subfolder
                                    // named by applicationPath, then in the one named by the
                                    // application identifier. If neither file loads, the exception
                                    // is swallowed and the XML is null.
                                    var xmlSourceFolder = Directory.GetParent(xmlFilePath)?.FullName;
                                    if (!string.IsNullOrEmpty(xmlSourceFolder))
                                    {
                                        var postFile = Path.Combine(xmlSourceFolder, applicationPath, "validSequences.xml");
                                        if (!File.Exists(postFile))
                                        {
                                            // v2 style folder
                                            postFile = Path.Combine(xmlSourceFolder, _submissionCacheConfiguration.GetApplicationIdentifier(submissions), "validSequences.xml");
                                        }
                                        importedSequencesXml = new XmlDocument();
                                        importedSequencesXml.Load(postFile);
                                    }
                                }
                                catch (Exception)
                                {
                                    importedSequencesXml = null;
                                }
                            }
                            else if (isRSubmissionCacheSeqEndpoint)
                            {
                                // The custom endpoint is asked with the folder name first, and
                                // with the application identifier only when the first call returns
                                // null.
                                importedSequencesXml =
                                    WorkflowExtensionVALMEMEX.GetApplicationSequencesFromCustomRepository(_engine, _logger, applicationPath);
                                if (importedSequencesXml == null)
                                {
                                    importedSequencesXml =
                                        WorkflowExtensionVALMEMEX.GetApplicationSequencesFromCustomRepository(_engine, _logger,
                                            _submissionCacheConfiguration.GetApplicationIdentifier(submissions));
                                }
                            }
                            else
                            {
                                // Reached only for the "imported" setting; the using declaration
                                // disposes the repository connection when this block ends.
                                using var connection = _connectionManager.GetConnection(null, null, false, false, null);
                                importedSequencesXml = connection.GetApplicationSequencesFromRepository(applicationPath);
                            }
                        }

                        // Unless ignore_import_attribute is true, only sequence elements with
                        // import="Ok" count: <sequence import="Ok">3</sequence> is taken and an
                        // unmarked <sequence>4</sequence> is not.
                        var ignoreImportAttributeXPath = ignoreImportAttribute ? "" : "[@import='Ok']";
                        // A repeated number keeps only its first node, so ToDictionary never meets
                        // a duplicate key; two nodes for 5 with grouped_folder "a" and "b" give
                        // {5: "a"}. A missing attribute gives a null value, a null XML gives a
                        // null map, and non-numeric sequence text makes int.Parse throw.
                        importedSequences = importedSequencesXml?.SelectNodes($"//sequence{ignoreImportAttributeXPath}")?
                            .Cast<XmlNode>()
                            .GroupBy(s => int.Parse(s.InnerText)) // Prevent inconsistent data, i.e. the same sequence number with multiple sub-folders
                            .Select(s => s.First())
                            .ToDictionary(s => int.Parse(s.InnerText), s => s.Attributes?["grouped_folder"]?.Value);
                        _logger.LogTrace("Received sequences from submission repository: {sequencesXml}", importedSequencesXml?.OuterXml);
                    }
                    catch (Exception)
                    {
                        // Every failure here, including int.Parse and the endpoint or repository
                        // calls, is replaced by this exception, which the outer handler reports
                        // with the general error message.
                        throw new Exception("Could not get imported sequences from submission repository");
                    }
                    _submissionCache.SetApplicationScope(overwriteSequenceBasedOn, isStagingContext, enforceAlternativeRootPath, submissions, xmlFilePath, alternativeRootPath, submissionRootId, submissionOperationReference, importedSequences);
                }
                else
                {
                    // Without an imported-sequence source the scope is set with a null sequence
                    // map.
                    _submissionCache.SetApplicationScope(overwriteSequenceBasedOn, isStagingContext, enforceAlternativeRootPath, submissions, xmlFilePath, alternativeRootPath, submissionRootId, submissionOperationReference, null);
                }
                
                // Checked only after the scope has been set, so a missing CV folder list fails the
                // action after SetApplicationScope has already run.
                if (string.IsNullOrEmpty(cvFolderPaths))
                {
                    throw new Exception("No CV Folder Path given");
                }
                
                // skipCacheCreation is false here, so the manager keeps the lookup as CvLookup for
                // the validation actions; cv.xml is read from or written to r_report_path.
                _cvMappingManager.InitializeCvMappingXml(cvFolderPaths.Split('|'), skipCvXmlCreation, false, _engine.GetVariable<string>("r_report_path", string.Empty), includeCvItemsWithEmptyStatus);
            }
            catch (Exception ex)
            {
                var reportMsg = _engine.Localization.Get("i18n_txt_rpt_set_application_scope_error");
                // An ArgumentException gets the not-found message built from the application
                // number, type and XML file; every other exception gets the general message.
                if (ex is ArgumentException)
                {
                    reportMsg = string.Format(_engine.Localization.Get("i18n_txt_rpt_set_application_scope_not_found"), appNumber, appType, xmlFile);
                }
                _engine.HandleError(action, saveSuccessTo!, saveErrorTo, reportError, string.Empty,reportMsg, ex);
                // Returning skips the final step, so the success variable stays false.
                return;
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }
            
        }
    }
    
     /// <summary>
     /// Reports context-of-use keywords with an unknown code. A keyword passes if the CV lookup
     /// holds its code as an active code under its code system, if the current unit defines it with
     /// status "active", or if the cache's GetKeyword finds it.
     /// </summary>
     public class ValidateKeywordCodesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ICvMappingManager _cvMappingManager;
        private readonly ISubmissionCache _submissionCache;
        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

        public ValidateKeywordCodesAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCache submissionCache)
        {
            _engine = engine;
            _cvMappingManager = cvMappingManager;
            _submissionCache = submissionCache;
        }

        public string Id =>  ActionIds.ValidateKeywordCodes.ToString();
        public string Category => "VALMEMEX (eCTD 4.0)";
        public string Subject => "General";
        public string Name =>  "Validate Keyword Codes";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
            var saveResultTo = parameters.GetParameterResolved("save_result_to").Trim();
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false").Trim());

            var validityResult = new XElement("items");

            // The result and error variables are cleared and success is set to "true" before
            // checking; findings and errors reach AddFinding and HandleError with the same success
            // variable.
            _engine.SetVariablesToEmptyString(saveResultTo, saveErrorTo);
            
            // 2. Save some initial values
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }

            try
            {
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var keyword in cou.Keywords)
                    {
                        // CvLookup throws when no lookup has been cached, and the catch below
                        // turns that into an error report.
                        if (_cvMappingManager?.CvLookup.GetByOidAndActiveCode(keyword.CodeSystem, keyword.Code) ==
                            null)
                        {
                            // The status comparison is exact and case-sensitive, so a unit keyword
                            // with status "Active" does not count here.
                            if (!_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == "active" && kw.ValueCode == keyword.Code && kw.ValueCodeSystem == keyword.CodeSystem) &&
                                _submissionCache.GetKeyword(keyword.CodeSystem, keyword.Code) == null)
                            {
                                // Each failing keyword adds one item, so a keyword repeated in a
                                // context of use adds repeated items; code C1 in code system 1.2.3
                                // under context of use cou1 gives target_id "C1|1.2.3|cou1".
                                validityResult.Add(new XElement("item",
                                    new XAttribute("target_id", $"{keyword.Code}|{keyword.CodeSystem}|{cou.IdRoot}"),
                                    new XAttribute("error_code", "invalid_keyword_code")
                                ));
                                var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid_finding",
                                    keyword.Code, keyword.CodeSystem, cou.IdRoot);
                                WorkflowEngineExtension.AddFinding(_engine, action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid"), false, finding);
                            }
                        }
                    }
                }
                
                // Save the result
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // DisableFormatting writes the result on one line; with no failures it is an
                    // empty items element.
                    _engine.SetVariableWithIndirection(saveResultTo, validityResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop before the result is saved, so the result variable
                // stays empty.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_error"), e);
            }
        }
    }
    
     /// <summary>
     /// Walks the contexts of use like the code check but tests only the code system. A keyword
     /// passes if the CV lookup knows the OID, if any active unit keyword uses that code system, or
     /// if the cache returns at least one keyword for it.
     /// </summary>
     public class ValidateKeywordCodeSystemsAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ICvMappingManager _cvMappingManager;
        private readonly ISubmissionCache _submissionCache;
        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

        public ValidateKeywordCodeSystemsAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCache submissionCache)
        {
            _engine = engine;
            _cvMappingManager = cvMappingManager;
            _submissionCache = submissionCache;
        }

        public string Id =>  ActionIds.ValidateKeywordCodeSystems.ToString();
        public string Category => "VALMEMEX (eCTD 4.0)";
        public string Subject => "General";
        public string Name =>  "Validate Keyword Code Systems";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
            var saveResultTo = parameters.GetParameterResolved("save_result_to").Trim();
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false").Trim());

            var validityResult = new XElement("items");

            _engine.SetVariablesToEmptyString(saveResultTo, saveErrorTo);
            
            // 2. Save some initial values
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }

            try
            {
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var keyword in cou.Keywords)
                    {
                        if (_cvMappingManager?.CvLookup.GetByOid(keyword.CodeSystem) == null)
                        {
                            // Here too, "active" must match exactly; the cache check asks for all
                            // keywords of the code system and fails only when the array is empty.
                            if (!_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == "active" && kw.ValueCodeSystem == keyword.CodeSystem) &&
                                _submissionCache.GetKeywords(keyword.CodeSystem).Length == 0)
                            {
                                // This target_id puts the code system first, as
                                // CodeSystem|IdRoot|Code, so an unknown code system used by two
                                // keywords in one context of use yields two items.
                                validityResult.Add(new XElement("item",
                                    new XAttribute("target_id", $"{keyword.CodeSystem}|{cou.IdRoot}|{keyword.Code}"),
                                    new XAttribute("error_code", "invalid_keyword_codesystem")
                                ));
                                var finding = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid_finding",
                                    keyword.CodeSystem, cou.IdRoot, keyword.Code);
                                WorkflowEngineExtension.AddFinding(_engine, action, saveSuccessTo, reportError, _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid"), false, finding);
                            }
                        }
                    }
                }
                
                // Save the result
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariableWithIndirection(saveResultTo, validityResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception e)
            {
                // As in the code check, an exception skips saving the result, so the result
                // variable stays empty.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_error"), e);
            }
        }
    }
}
