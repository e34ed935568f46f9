/*
 * Copies the form values stored for a web session into workflow variables. Execute resolves its
 * parameters and takes the session id from the parameter or, failing that, from the engine. It
 * then fetches the settings for the current activity's node from the validation services client
 * and writes each control's values, joined into one string, under the control's key. An optional
 * success variable is set to "false" first and becomes "true" only after every value is written,
 * so an early return or a failure leaves it false.
 */
using System;
using System.Collections.Generic;
using Zalvavia.SubmissionValidationServices.API.Client.v6;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.WebAccess;

public class CustomFormAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionValidationServicesClient _client;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>(
    [
        ParameterNames.FormJson,
        ParameterNames.SessionId,
        ParameterNames.Separator,
        ParameterNames.SaveErrorTo,
        ParameterNames.SaveSuccessTo,
        ParameterNames.ReportError,
    ]);

    public CustomFormAction(IWorkflowEngine engine, ISubmissionValidationServicesClient client)
    {
        _engine = engine;
        _client = client;
    }

    public string Id => ActionIds.CustomForm.ToString();
    public string Category => MetaDataConstants.CategoryInternal;
    public string Subject => MetaDataConstants.SubjectWebAccess;
    public string Name => "Custom Form";
    public string? LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string sessionId = parameters.GetParameterResolved(ParameterNames.SessionId, false, string.Empty);
        string separator = parameters.GetParameterResolved(ParameterNames.Separator, false, ",");
        string successVar = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo, false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, false, "false"));
        string errorVar = parameters.GetParameterResolved(ParameterNames.SaveErrorTo, false, string.Empty).Trim();

        // An explicit session_id parameter wins; otherwise the session id the engine holds in
        // r_session_id is used.
        if (string.IsNullOrEmpty(sessionId))
        {
            sessionId = _engine.GetVariable<string>(LocalDef.R_SESSION_ID, string.Empty);
        }

        // Reset before any work so a caller never sees a stale "true" from an earlier run.
        if (!string.IsNullOrEmpty(successVar))
        {
            _engine.SetVariable(successVar, "false");
        }

        // With no session from either source the action returns without reporting an error.
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        try
        {
            IDictionary<string, ICollection<string>> customFormSessionSetting = _client.Sessions_GetNodeSettings(sessionId, action.Activity.Id).ControlDictionary;

            // A null or empty dictionary is treated as a failure, so it reaches the catch block
            // and HandleError like any other error.
            if (customFormSessionSetting == null || customFormSessionSetting.Count < 1)
            {
                throw new Exception(_engine.Localization.GetWithDefault(
                    LocalDef.I18N_TXT_RPT_WEB_ACCESS_ERROR_MISSING_CUSTOM_FORM_VALUES,
                    "No values found for this form"));
            }

            foreach (KeyValuePair<string, ICollection<string>> keyValuePair in customFormSessionSetting)
            {
                // Each key becomes a variable name; values ["a","b"] with separator "," give
                // "a,b", and an empty collection gives an empty string.
                _engine.SetVariable(keyValuePair.Key, string.Join(separator, keyValuePair.Value));
            }

            if (!string.IsNullOrEmpty(successVar))
            {
                _engine.SetVariable(successVar, "true");
            }
        }
        catch (Exception ex)
        {
            // Every failure, including the missing-values exception above, goes to the engine's
            // HandleError with the success and error variable names and a localized prefix.
            _engine.HandleError(action, successVar, errorVar, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault(
                    LocalDef.I18N_TXT_RPT_WEB_ACCESS_ERROR_GETTING_CUSTOM_FORM_VALUES,
                    "Could not get custom form values:"),
                ex);
        }
    }
}
