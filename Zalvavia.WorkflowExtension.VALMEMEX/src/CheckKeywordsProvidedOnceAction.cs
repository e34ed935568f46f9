/*
 * Reports keywords that are given more than once within a single context of use of the current
 * submission unit. For every context of use, Execute resolves its keywords into two lists through
 * ResolveCoUKeywords. The first list is grouped by code and the second by
 * CodeSystemWithoutVersion. Each group with more than one member becomes an XML item and a
 * finding. Items from all contexts of use collect in one element, which is written after the try
 * block, so items found before an exception are still saved.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckKeywordsProvidedOnceAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ICvMappingManager _cvMappingManager;
    private readonly ISubmissionCache _submissionCache;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    public CheckKeywordsProvidedOnceAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _cvMappingManager = cvMappingManager;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckKeywordsProvidedOnce.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check if provided Keywords exist only once";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveTo_Success = parameters.GetParameterResolved("save_success_to", false).Trim();
        string saveTo_Error = parameters.GetParameterResolved("save_error_to", false).Trim();
        string saveTo_Result = parameters.GetParameterResolved("save_result_to", false).Trim();
        bool reportAsError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        var resultItems = new XElement("items");

        _engine.SetVariablesToEmptyString(saveTo_Error, saveTo_Result);
        _engine.SetVariable(saveTo_Success, true);
        
        try
        {
            foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                // Duplicates are only looked for within one context of use; the same keyword in
                // two different contexts of use is not flagged.
                var (coukws, coucvws) = WorkflowExtensionVALMEMEX.ResolveCoUKeywords(_submissionCache, _cvMappingManager, cou.Keywords);

                // check coukws for duplicate codes
                var coukwDuplicates =
                    coukws.GroupBy(kw => kw.Code).Where(kw => kw.Count() > 1).Select(kw => kw.First());

                // Taking the first of each group reports a duplicate once however often it
                // repeats, so codes X, X, X give one finding for X. The keyword list above is
                // grouped by Code alone, so equal codes from different code systems also count as
                // duplicates.
                var coucvwsDuplicates =
                    coucvws.GroupBy(kw => kw.CodeSystemWithoutVersion()).Where(kw => kw.Count() > 1).Select(kw => kw.First());

                foreach (var coukwDuplicate in coukwDuplicates)
                {
                    // The label is the description looked up with the first entry's code system
                    // and code. It falls back to the bare code when the lookup or its description
                    // is null.
                    var codeChain = _cvMappingManager.CvLookup.GetByOidAndCode(coukwDuplicate.CodeSystem,
                        coukwDuplicate.Code)?.Description ?? coukwDuplicate.Code;
                    // The target_id joins label, context-of-use IdRoot and code with pipes, e.g.
                    // "desc|R1|C1".
                    resultItems.Add(
                        new XElement("item",
                            new XAttribute("target_id",
                                $"{codeChain}|{cou.IdRoot}|{cou.Code}"),
                            new XAttribute("error_code", "keyword_cou_duplicate")));
                    var error = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding",
                        codeChain,
                        cou.IdRoot,
                        cou.Code);
                    WorkflowEngineExtension.AddFinding(_engine, action, saveTo_Success, reportAsError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"),
                        false, error);
                }
                foreach (var coucvwDuplicate in coucvwsDuplicates)
                {
                    // The label falls back to the raw code system when no short name is found for
                    // it.
                    var csShortName =
                        _cvMappingManager.CvLookup.GetByOid(coucvwDuplicate.CodeSystem)?.ShortName ??
                        coucvwDuplicate.CodeSystem;
                    // Both kinds of duplicate share the error code and the localized messages;
                    // only the label in target_id differs.
                    resultItems.Add(
                        new XElement("item",
                            new XAttribute("target_id",
                                $"{csShortName}|{cou.IdRoot}|{cou.Code}"),
                            new XAttribute("error_code", "keyword_cou_duplicate")));
                    var error = _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding",
                        csShortName,
                        cou.IdRoot,
                        cou.Code);
                    WorkflowEngineExtension.AddFinding(_engine, action, saveTo_Success, reportAsError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"),
                        false, error);
                }
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, saveTo_Success, saveTo_Error, reportAsError, string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_error"), ex);
        }

        // Without a result variable name the items are discarded. Otherwise they are written as
        // single-line XML, or as <items /> when no duplicate was found.
        if (!string.IsNullOrEmpty(saveTo_Result))
        {
            _engine.SetVariableWithIndirection(saveTo_Result, resultItems.ToString(SaveOptions.DisableFormatting));
        }
    }
}
