/*
 * Reports each inactive context of use in the current submission unit for which GetContextOfUse,
 * called with its IdRoot and false, returns nothing, and which has no IdExtension. Each such
 * context of use produces an engine finding and an initial_cou_suspended item in an items element.
 * That element is written to save_result_to when the loop finishes without an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckCorrectnessOfInitialContextOfUseDefinitionAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };

    public CheckCorrectnessOfInitialContextOfUseDefinitionAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the unique identification of this extension action.
    /// </summary>
    /// <value>The extension identifier.</value>
    public string Id => ActionIds.CheckCorrectnessOfInitialContextOfUseDefinition.ToString();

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
    public string Name => "Check correctness of initial Context of Use definition";

    /// <summary>
    /// Gets the license key required by the extension.
    /// </summary>
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // With no context of use reported, success stays true and the result becomes <items />.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var errors = new XElement("items");
            // Contexts of use whose IsActive is true are never examined.
            foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(c => !c.IsActive))
            {
                // The IdRoot null test comes first, so GetContextOfUse never receives null and the
                // XAttribute below, which rejects null, always gets a value. A null or empty
                // IdExtension counts as absent. For example, an inactive context of use with
                // IdRoot r1, no stored match and an empty IdExtension is reported, while the same
                // one with IdExtension 2 is not.
                if (cou.IdRoot != null && _submissionCache.GetContextOfUse(cou.IdRoot, false) == null && string.IsNullOrEmpty(cou.IdExtension))
                {
                    errors.Add(new XElement("item",
                        new XAttribute("target_id", cou.IdRoot),
                        new XAttribute("error_code", "initial_cou_suspended")
                    ));

                    // The finding carries only the IdRoot, the same value as the item's target_id.
                    _engine.AddFinding(action, saveSuccessTo, reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_check_context_of_use_definition_suspended"),
                        false,
                        cou.IdRoot
                    );
                }
            }

            // Written only inside the try; after an exception, save_result_to stays the empty
            // string.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, errors.ToString(SaveOptions.DisableFormatting));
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
                _engine.Localization.AddWrapper("i18n_txt_rpt_check_context_of_use_definition_error"),
                ex
            );
        }
    }
}
