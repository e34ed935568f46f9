/*
 * Looks for contexts of use in the current submission unit that replace another context of use of
 * that same unit, and reports each such case. Execute presets the output variables and gathers the
 * IdRoots of the unit's contexts of use. It then checks every replacement target against those
 * IdRoots, adding an XML item and a finding for each match. The collected items are written as one
 * XML string only when a result variable name is given. Any exception is passed to the engine's
 * error handler with a localized message.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckExistenceOfReplacedContextOfUsesAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    public CheckExistenceOfReplacedContextOfUsesAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckExistenceOfReplacedContextOfUses.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check if any replaced Context of Uses is defined in the same submission unit";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveTo_Success = parameters.GetParameterResolved("save_success_to", false).Trim();
        string saveTo_Error = parameters.GetParameterResolved("save_error_to", false).Trim();
        string saveTo_Result = parameters.GetParameterResolved("save_result_to", false).Trim();
        bool reportAsError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // initialize
        _engine.SetVariable(saveTo_Success, true);

        // Error and result start empty, so if the check throws, the result variable keeps the
        // empty string rather than a partial item list.
        _engine.SetVariablesToEmptyString(saveTo_Error, saveTo_Result);


        try
        {
            var resultItems = new XElement("items");
            // IdRoots equal to one fixed value are left out, so a replacement that points at that
            // value never counts as a same-unit match.
            var all_ID_Roots = _submissionCache.CurrentSubmissionUnit.ContextOfUses
                .Where(cou => cou.IdRoot != "2.16.840.1.113883.3.989.2.2.1.13.1").Select(x => x.IdRoot).ToArray();
            foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
            {
                foreach (var rep in cou.Replaces)
                {
                    // Example: contexts of use with IdRoots A and B, where B replaces A, give one
                    // item with target_id A; a replacement of an IdRoot that no context of use in
                    // this unit has adds nothing.
                    if (all_ID_Roots.Contains(rep.ReplaceIdRoot))
                    {
                        resultItems.Add(
                            new XElement("item", new XAttribute("target_id", $"{rep.ReplaceIdRoot ?? string.Empty}"),
                                new XAttribute("error_code", "replaced_cou_same_submission_unit")));
                        WorkflowEngineExtension.AddFinding(_engine, action, saveTo_Success, reportAsError,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_same_submission_unit"),
                            false, findingItems: rep.ReplaceIdRoot ?? string.Empty);
                    }
                }
            }

            if (!string.IsNullOrEmpty(saveTo_Result))
            {
                // DisableFormatting yields single-line XML such as <items><item target_id="A"
                // error_code="replaced_cou_same_submission_unit" /></items>, or <items /> when
                // nothing matched.
                _engine.SetVariableWithIndirection(saveTo_Result, resultItems.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, saveTo_Success, saveTo_Error, reportAsError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_error"), ex);
        }
    }

}
