/*
 * Reports a potential duplicate application identifier, based on the submission unit that
 * GetSubmissionUnitByApplicationIdRoot returns. Only a non-null unit produces output. The XML item
 * and the finding both combine the current unit's application root, the other unit's identifier as
 * formatted by the cache configuration, and that unit's sequence number. Output variables are
 * reset first, and the XML result is written at the end of the try block, so an exception skips
 * it.
 */
using System.Xml.Linq;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckUniquenessOfApplicationIdentifierAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
    private readonly ISubmissionCache _submissionCache;
    
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error"
    };
    
    public CheckUniquenessOfApplicationIdentifierAction(
        IWorkflowEngine engine,
        ISubmissionCacheConfiguration submissionCacheConfiguration,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckUniquenessOfApplicationIdentifier.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check uniqueness of Application identifier";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var saveInvalidTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty ).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
        
        // As in the sibling checks, the variable named by save_success_to starts as true and is
        // passed on to AddFinding and HandleError.
        _engine.SetVariable(
            saveInvalidTo,
            true);

        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine,
            saveErrorTo,
            saveResultTo);
        try
        {
            var items = new XElement("items");

            // The call takes no argument, so what it compares against is decided inside the cache;
            // this method only reacts to whether a unit came back.
            var potentialDuplicate = _submissionCache.GetSubmissionUnitByApplicationIdRoot();
            
            if (potentialDuplicate is not null)
            {
                // target_id has three '|'-separated parts; for example, current root R, other
                // identifier A and sequence 0003 give "R|A|0003".
                items.Add(new XElement("item",
                    new XAttribute("target_id", $"{_submissionCache.CurrentSubmissionUnit.ApplicationIdRoot}|{_submissionCacheConfiguration.GetApplicationIdentifier(potentialDuplicate)}|{potentialDuplicate.SequenceNumber}"),
                    new XAttribute("error_code", "duplicated_application_id")));
                
                // GetApplicationIdentifier is called a second time with the same unit to fill the
                // localized finding text.
                var targetFinding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate_finding", _submissionCache.CurrentSubmissionUnit.ApplicationIdRoot,_submissionCacheConfiguration.GetApplicationIdentifier(potentialDuplicate),potentialDuplicate.SequenceNumber);
                WorkflowEngineExtension.AddFinding(
                    _engine,
                    action,
                    saveInvalidTo,
                    reportError,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate"),
                    false,
                    targetFinding);
            }

            // With no duplicate, the written result is the empty element <items />.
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
                _engine.Localization.AddWrapper("i18n_txt_rpt_check_application_id_unique_error"),
                ex);
        }
    }
}
