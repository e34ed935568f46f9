/*
 * Checks whether the submission cache holds another submission unit with the same sequence number
 * and, if so, reports a localized finding and builds an XML item describing that unit. Execute
 * first resolves its four parameters, clears the result and error variables, and presets the
 * success variable to "true". It then lets AddFinding or HandleError report the outcome. The XML
 * result is written whenever a result variable is given, including after an exception.
 */
using System.Xml.Linq;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckUniqueSequenceNumberAction(
    IWorkflowEngine engine,
    ICvMappingManager cvMappingManager,
    ISubmissionCacheConfiguration submissionCacheConfiguration,
    ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly ICvMappingManager _cvMappingManager = cvMappingManager;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration = submissionCacheConfiguration;
    private readonly ISubmissionCache _submissionCache = submissionCache;

    /// <summary>
    /// These names must match the keys that Execute passes to GetParameterResolved.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    public string Id => ActionIds.CheckUniqueSequenceNumber.ToString();

    public string Category => "VALMEMEX (eCTD 4.0)";

    public string Subject => "General";

    public string Name => "Check uniqueness of Sequence Number";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string toSuccess = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string toError = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string target = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool addError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // The result and error variables are cleared first, so values from an earlier run do not
        // survive when no duplicate is found.
        _engine.SetVariablesToEmptyString(target, toError);

        if (!string.IsNullOrEmpty(toSuccess))
        {
            // Success is preset before the check, so it stays "true" unless the finding or error
            // path changes the variable named by toSuccess.
            _engine.SetVariable(toSuccess, "true");
        }

        var result = new XElement("item");

        try
        {
            SubmissionUnit? duplicate = _submissionCache.GetSameSequenceSubmissionUnit();
            if (duplicate is not null)
            {
                // Uses the description of the first CV entry whose Code equals the duplicate's
                // ApplicationCode, and falls back to the raw code when no entry matches.
                string applicationCodeDescription = _cvMappingManager.CvLookup.GetAllEntries().FirstOrDefault(entry => entry.Code?.Equals(duplicate.ApplicationCode) ?? false)?.Description ?? duplicate.ApplicationCode;
                // target_id joins five values with "|" in this order: sequence number, application
                // identifier, code, description, path.
                result.Add(new XElement("item", new XAttribute("target_id", $"{duplicate.SequenceNumber}|{_submissionCacheConfiguration.GetApplicationIdentifier(duplicate)}|{duplicate.ApplicationCode}|{applicationCodeDescription}|{duplicate.Path}"), new XAttribute("error_code", "duplicated_sequence_number_in_application")));
                string finding = _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate_finding", duplicate.SequenceNumber, _submissionCacheConfiguration.GetApplicationIdentifier(duplicate), applicationCodeDescription, duplicate.Path);
                WorkflowEngineExtension.AddFinding(_engine, action, toSuccess, addError, _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate"), false, finding);
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, toSuccess, toError, addError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_error"), e);
        }

        // With no duplicate, the saved value is the empty element "<item />", written on one line.
        if (!string.IsNullOrEmpty(target))
        {
            _engine.SetVariableWithIndirection(target, result.ToString(SaveOptions.DisableFormatting));
        }
    }
}
