/*
 * Checks whether an application referenced by identifier is present in the submission cache and
 * writes the outcome into workflow variables. Execute reads the names of its target variables from
 * the parameters and presets those variables. It then looks the reference up by its submission id
 * extension. If the lookup throws, the exception goes to the engine's error handling instead of
 * escaping.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckExistenceOfApplicationReferenceAction :
    IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error", "referenced_application" };

    public CheckExistenceOfApplicationReferenceAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    public string Id => ActionIds.CheckExistenceOfApplicationReference.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check if referenced application exists";
    public string LicenseKey => "eCTD";
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string saveTo_Success = parameters.GetParameterResolved("save_success_to", false).Trim();
        string saveTo_Error = parameters.GetParameterResolved("save_error_to", false).Trim();
        string saveTo_Result = parameters.GetParameterResolved("save_result_to", false).Trim();
        // The report_error parameter defaults to the text "false", so reportAsError is false
        // unless that parameter is supplied.
        bool reportAsError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        string referencedApplication = parameters.GetParameterResolved("referenced_application", false).Trim();

        // initialize
        _engine.SetVariable(saveTo_Success, true);
        // Presetting the result to false means it still reads false if the lookup below throws,
        // and the error variable starts empty.
        _engine.SetVariable(saveTo_Error, String.Empty);
        _engine.SetVariable(saveTo_Result, false);


        try
        {
            // Any non-null submission unit counts as existing; for a reference "X" with no cached
            // unit, the result stays false and no finding is added.
            bool applicationExists = _submissionCache.GetSubmissionUnitBySubmissionIdExtension(referencedApplication) != null;
            _engine.SetVariable(saveTo_Result, applicationExists);
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, saveTo_Success, saveTo_Error, reportAsError, String.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_existence_referenced_application_error"), ex);
        }
    }
}
