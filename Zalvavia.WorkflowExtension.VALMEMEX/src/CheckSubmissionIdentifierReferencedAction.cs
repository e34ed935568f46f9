/*
 * Reports when the submission identifier root recorded on the current submission unit matches no
 * submission unit known to the cache. It follows the same sequence as the sibling checks: reset
 * the error and result variables, set the success variable to true, and run the lookup. It then
 * adds at most one item with error code invalid_submission_id_reference plus one engine finding,
 * and writes the XML result if a result variable was named. Exceptions go to HandleError with this
 * check's own error text.
 */
using System.Xml.Linq;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckSubmissionIdentifierReferencedAction : IWorkflowExtensionAction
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
    
    public CheckSubmissionIdentifierReferencedAction(
        IWorkflowEngine engine,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckSubmissionIdentifierReferenced.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "FDA";
    public string Name => "Check if the submission identifier referenced exists";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var saveInvalidTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty ).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
        
        // The variable named by save_success_to starts as true; the same name is handed to
        // AddFinding and HandleError.
        _engine.SetVariable(
            saveInvalidTo,
            true);

        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine,
            saveErrorTo,
            saveResultTo);
        try
        {
            var items = new XElement("items");
            
            // The lookup uses the current unit's own SubmissionIdRoot. Only an empty array counts
            // as unreferenced; any count of one or more passes.
            var submissionIds = _submissionCache.GetSubmissionUnits(_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot);
            if (submissionIds.Length == 0)
            {
                // A null root is written as an empty target_id, while the localized finding text
                // receives the raw value.
                items.Add(new XElement("item",
                    new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot ?? string.Empty),
                    new XAttribute("error_code", "invalid_submission_id_reference")));
                var targetFinding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_referenced_not_found_finding", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot);
                WorkflowEngineExtension.AddFinding(
                    _engine,
                    action,
                    saveInvalidTo,
                    reportError,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_referenced_not_found"),
                    false,
                    targetFinding);
            }

            // Written on both outcomes: <items /> when the identifier was found, one child item
            // otherwise.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
        }
        catch (Exception ex)
        {
            _engine.HandleError(
                action,
                saveInvalidTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_check_submission_referenced_error"),
                ex);
        }
    }
}
