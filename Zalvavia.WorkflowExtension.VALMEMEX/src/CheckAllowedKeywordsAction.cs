/*
 * Checks every keyword of each context of use in the current submission unit against the keywords
 * that an XML vocabulary file allows for that context-of-use code, and reports each keyword that
 * is not allowed. For each context of use, the allowed entries from the file are split into two
 * lists, OIDs and custom codes. Each keyword is then matched against one of the two lists, chosen
 * by whether CvLookup knows its code system as an OID. Violations become engine findings and also
 * items in an items XML element. That element is written to save_result_to at the end, even after
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckAllowedKeywordsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ICvMappingManager _cvMappingManager;
    /// <summary>
    /// Provides the current submission unit whose contexts of use are checked, and resolves
    /// keywords whose code system is not a known OID.
    /// </summary>
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Names of the parameters that Execute reads; the save_* entries name workflow variables that
    /// Execute writes to.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "use_cv_oids",
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };

    public CheckAllowedKeywordsAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _cvMappingManager = cvMappingManager;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the unique identification of this extension action.
    /// </summary>
    /// <value>The extension identifier.</value>
    public string Id => ActionIds.CheckAllowedKeywords.ToString();

    /// <summary>
    /// Gets the category of this action to group all similar actions.
    /// </summary>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <summary>
    /// Gets the subject of this action to group all similar actions.
    /// </summary>
    public string Subject => "General";

    /// <summary>
    /// Gets the name of the extension.
    /// </summary>
    public string Name => "Check allowed Keywords";

    /// <summary>
    /// Gets the license key required by the extension.
    /// </summary>
    public string LicenseKey => "eCTD";

    /// <summary>
    /// Check if the Keywords are allowed for the corresponting Context of use
    /// </summary>
    /// <param name="action">Extension action instance</param>
    /// <param name="parameters">List of parameters for the lookup</param>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Every value is trimmed, so a variable name with surrounding spaces still resolves. An
        // empty save_result_to later suppresses writing the result.
        string useCvOids = parameters.GetParameterResolved("use_cv_oids", false, string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

        var errors = new XElement("items");

        // Output from any earlier run is cleared, and success is preset to the string true. After
        // this point only AddFinding and HandleError, which both receive saveSuccessTo, are given
        // the success variable.
        _engine.SetVariablesToEmptyString(saveResultTo, saveErrorTo);
        _engine.SetVariable(saveSuccessTo, "true");

        try
        {
            // The file is looked up under the r_config_path workflow variable, which defaults to
            // an empty string. With no config path, Path.Combine yields a relative path, which
            // File.Exists resolves against the process working directory.
            string path = Path.Combine(_engine.GetVariable("r_config_path", string.Empty), LocalDef.PATH_TO_CV_FOLDER, "cou-codes-with-keywords.xml");
            if (!File.Exists(path))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError,
                    string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_could_not_find", path),
                    null);
                // Returning here skips the final write, so save_result_to keeps the empty string
                // set above rather than holding an empty items element.
                return;
            }

            var cvDoc = XDocument.Load(path);
            // Whatever text this returns for use_cv_oids is spliced between //cv and /item in
            // every query below.
            var cvKeywordFilter = WorkflowExtensionVALMEMEX.GetXPathCvFilter(useCvOids);

            foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                // For a context-of-use code of 12 the query is
                // //cv{filter}/item[code='12']/keywords/keyword. A code with no matching item
                // yields no elements, so both allowed lists stay empty and every keyword of that
                // context of use is reported.
                var availableKeywordCvs = cvDoc.XPathSelectElements($"//cv{cvKeywordFilter}/item[code='{cou.Code}']/keywords/keyword");

                var allowedOids = new List<string>();
                var allowedCvs = new List<string>();

                foreach (var keywordCvCode in availableKeywordCvs)
                {
                    // Entries typed custom are matched by their code attribute, and all others by
                    // their oid attribute. The OID goes through SetTrailingPeriod, while the
                    // keyword side goes through CodeSystemWithoutVersion. Both must keep producing
                    // the same form, or no OID will ever match.
                    if (keywordCvCode.Attribute("type")?.Value == "custom")
                        allowedCvs.Add(keywordCvCode.Attribute("code")?.Value);
                    else
                        allowedOids.Add(keywordCvCode.Attribute("oid")?.Value.SetTrailingPeriod());
                }

                foreach (var keyword in cou.Keywords)
                {
                    string keywordValueCodeSystemName;

                    //Keyword code system is OID - Check if keyword is allowed in the context of use
                    if (_cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) != null)
                    {
                        // The list test uses CodeSystemWithoutVersion(), while the CvLookup test
                        // above uses the full keyword.CodeSystem.
                        if (allowedOids.Contains(keyword.CodeSystemWithoutVersion()))
                            continue;

                        // This repeats the GetByOid call that just succeeded. The raw code system
                        // is used only when ShortName is null.
                        keywordValueCodeSystemName = _cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem)?.ShortName ?? keyword.CodeSystem;
                    }
                    else
                    {//Keyword code system is NOT OID - Check if keyword is allowed in the context of use
                        // The keyword is resolved by code system and code, and it is the resolved
                        // Code, not the keyword's own, that must be among the custom codes. A
                        // keyword that cannot be resolved is always reported.
                        var keywordFromDatabase = _submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);

                        if (keywordFromDatabase != null && allowedCvs.Contains(keywordFromDatabase.Code))
                            continue;

                        // The Description comes from a lookup by the resolved keyword's code
                        // system and code. It falls back to the raw code system when the keyword
                        // was not resolved or the lookup finds nothing.
                        keywordValueCodeSystemName = _cvMappingManager.CvLookup.GetByOidAndCode(keywordFromDatabase?.CodeSystem, keywordFromDatabase?.Code)?.Description ?? keyword.CodeSystem;
                    }

                    // One item is added for each disallowed keyword, so a keyword repeated within
                    // a context of use yields repeated items. target_id joins the name, IdRoot and
                    // code with pipes, for example Name|root-1|12.
                    errors.Add(new XElement("item",
                        new XAttribute("target_id", $"{keywordValueCodeSystemName}|{cou.IdRoot}|{cou.Code}"),
                        new XAttribute("error_code", "keyword_not_allowed")
                    ));

                    string finding = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding",
                        keywordValueCodeSystemName,
                        cou.IdRoot,
                        cou.Code
                    );
                    _engine.AddFinding(action, saveSuccessTo, reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid"),
                        false,
                        finding
                    );
                }
            }
        }
        catch (Exception ex)
        {
            // An exception from loading or querying the file, or from any lookup, ends all
            // checking. Findings and items added before it are kept, and the result is still
            // written below.
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_error"),
                ex
            );
        }

        if (!string.IsNullOrEmpty(saveResultTo))
        {
            // The items element is serialized without indentation, so a run with no violations
            // stores <items />.
            _engine.SetVariableWithIndirection(saveResultTo, errors.ToString(SaveOptions.DisableFormatting));
        }
    }
}
