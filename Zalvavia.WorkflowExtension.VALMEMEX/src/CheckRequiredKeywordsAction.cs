/*
 * Checks each context of use of the current submission unit against the required keywords listed
 * for its code in cou-codes-with-keywords.xml, found under the configured CV folder. For each
 * context of use, the keywords are first resolved through the CV mapping manager. Then every
 * keyword element marked required='true' for that code is tested: custom keywords are matched by
 * code, all others by OID. Each missing keyword becomes an item in the XML result and an engine
 * finding. The result variable is written after the try/catch, so it is also set after a handled
 * exception, holding the items gathered so far; only a missing CV file returns early without
 * writing it.
 */
using System.Xml.Linq;
using System.Xml.XPath;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckRequiredKeywordsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ICvMappingManager _cvMappingManager;
    private readonly ISubmissionCache _submissionCache;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "use_cv_oids",
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };
    
    public CheckRequiredKeywordsAction(
        IWorkflowEngine engine,
        ICvMappingManager cvMappingManager,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _cvMappingManager = cvMappingManager;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckRequiredKeywords.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check required Keywords";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // use_cv_oids is turned into an XPath filter below and decides which cv elements of the
        // file are searched.
        var useCvOids = parameters.GetParameterResolved("use_cv_oids", false, string.Empty).Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty ).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        // Unlike the other parameters, report_error is converted by BoolFromString without being
        // trimmed first.
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

        var items = new XElement("item");
        
        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine,
            saveResultTo,
            saveErrorTo);
        // The success variable receives the string "true" only when a name was given; findings and
        // HandleError below receive the same name.
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, "true");
        
        try
        {
            // Load cv file
            var xmlCvFile = Path.Combine(_engine.GetVariable("r_config_path", string.Empty), LocalDef.PATH_TO_CV_FOLDER, "cou-codes-with-keywords.xml");
            // A missing CV file is reported through HandleError with a null exception and ends the
            // action before any check or result output.
            if (!File.Exists(xmlCvFile))
            {
                _engine.HandleError(
                    action,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_could_not_find", xmlCvFile),
                    null);
                
                return;
            }

            var cvDocument = XDocument.Load(xmlCvFile);
            // The returned filter is inserted directly after //cv in the query below, so an empty
            // filter searches every cv element.
            var xpathCvFilter = WorkflowExtensionVALMEMEX.GetXPathCvFilter(useCvOids);
            
            foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                // ResolveCoUKeywords returns two collections. keywords is compared by Code for
                // custom requirements, and contextOfUseKeywords is compared by code system for the
                // rest.
                var (keywords, contextOfUseKeywords) = WorkflowExtensionVALMEMEX.ResolveCoUKeywords(_submissionCache, _cvMappingManager, contextOfUse.Keywords);
                
                // For a code X and an empty filter, the query is
                // //cv/item[code='X']/keywords/keyword[@required='true'], so each required keyword
                // of that code is visited once.
                foreach (var element in cvDocument.XPathSelectElements($"//cv{xpathCvFilter}/item[code='{contextOfUse.Code}']/keywords/keyword[@required='true']"))
                {
                    var requiredKeywordCode = element.Attribute("code")?.Value;
                    string? error;
                    string? target;
                    // Keywords with type='custom' are matched by their code attribute; any other
                    // or absent type is matched by OID.
                    if(element.Attribute("type")?.Value == "custom")
                    {
                        if(keywords.Select(kw => kw.Code).Contains(requiredKeywordCode))
                            continue;
                    
                        error = "custom_required_keyword_not_found";
                        // The report target prefers the description of the first CV lookup entry
                        // with that code and falls back to the bare code.
                        target = _cvMappingManager.CvLookup.GetAllEntries().FirstOrDefault(e => e.Code?.Equals(requiredKeywordCode) ?? false)?.Description
                                 ?? 
                                 requiredKeywordCode;
                    }
                    else
                    {
                        // The oid attribute, passed through SetTrailingPeriod, is what is compared
                        // and looked up below; an element without an oid is skipped and never
                        // reported.
                        var oid = element.Attribute("oid")?.Value.SetTrailingPeriod();
                        if (string.IsNullOrEmpty(oid))
                            continue;
                    
                        if(contextOfUseKeywords.Select(kw => kw.CodeSystemWithoutVersion()).Contains(oid))
                            continue;
                    
                        error = "required_keyword_not_found";
                        // The first CV entry returned for that OID start supplies the short name
                        // shown; if there is none, the OID itself is shown.
                        target = _cvMappingManager.CvLookup.GetByOidStart(oid).FirstOrDefault()?.ShortName
                                 ?? 
                                 oid;
                    }

                    if (string.IsNullOrEmpty(error))
                        continue;
                    
                    // Add finding to res.
                    items.Add(new XElement("item",
                        new XAttribute("target_id", $"{target}|{contextOfUse.Code}|{contextOfUse.IdRoot}"),
                        new XAttribute("error_code", error)));
                
                    // The finding text carries the same three values as the item's target_id,
                    // which joins target, context-of-use code and IdRoot with '|', e.g. "T|X|R".
                    var targetFinding = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing_finding", target, contextOfUse.IdRoot, contextOfUse.Code);
                    WorkflowEngineExtension.AddFinding(
                            _engine,
                            action,
                            saveSuccessTo,
                            reportError,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing"),
                            false,
                            targetFinding);
                }
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_error"),
                ex);
        }
        
        // When no required keyword is missing, the result is the empty element <item />.
        if (!string.IsNullOrEmpty(saveResultTo))
            _engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
    }
}
