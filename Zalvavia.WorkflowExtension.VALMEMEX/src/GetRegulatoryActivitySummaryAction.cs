/*
 * Builds an XML list describing the submission units of the current unit's regulatory activity,
 * ordered by sequence number, and saves it to a workflow variable. The cache is queried with the
 * current unit's submission id root and the legacy regulatory activity reference that the
 * configuration derives from that unit. The include_following_sequences flag is passed through
 * unchanged. The current unit is appended to that set, and any exception goes to the engine's
 * error handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.Logging;

#endregion

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class GetRegulatoryActivitySummaryAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;
    private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;

    public GetRegulatoryActivitySummaryAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCacheConfiguration = submissionCacheConfiguration;
        _submissionCache = submissionCache;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "include_following_sequences"
    };

    public string Id => ActionIds.GetRegulatoryActivitySummary.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Get Regulatory Activity Summary";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Forwarded unchanged as the third argument of GetSubmissionUnits, so its effect depends
        // on that cache query alone.
        var includeFollowingSequences = _engine.BoolFromString(parameters.GetParameterResolved("include_following_sequences", false, string.Empty).Trim());
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success is preset to true and the error and result variables cleared, so only the catch
        // path can change the outcome afterwards.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var items = new XElement("items");

            // The current unit is added with Append and nothing is de-duplicated. OrderBy is
            // stable, so cache units returned as sequences 3 and 1 plus a current unit of 2 give
            // items 1, 2, 3, and ties keep the cache units ahead of the current one.
            foreach (var submissionUnit in _submissionCache.GetSubmissionUnits(_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, _submissionCacheConfiguration.GetLegacyRegulatoryActivityReference(_submissionCache.CurrentSubmissionUnit), includeFollowingSequences)
                .Append(_submissionCache.CurrentSubmissionUnit)
                .OrderBy(submissionUnit => submissionUnit.SequenceNumberInt))
            {
                // A null property becomes an empty element such as "<schema_version />", so every
                // item keeps the same seven children in the same order.
                items.Add(new XElement(
                    "item",
                    new XElement("application_type_code", submissionUnit.ApplicationCode),
                    new XElement("submission_unit_type_code", submissionUnit.SubmissionUnitCode),
                    new XElement("submission_type_code", submissionUnit.SubmissionCode),
                    new XElement("sequence_number", submissionUnit.SequenceNumber),
                    new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
                    new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
                    new XElement("schema_version", submissionUnit.SchemaVersion)));
            }
            
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // An activity with no units still yields "<items />" once the current unit is
                // added, and the string is saved only when a result variable was named.
                _engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // The result variable is written only at the end of the try, so an exception before
            // that write leaves it empty.
            _engine.HandleError(action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_get_regulatory_activity_summary_error"),
                ex);
        }
    }
}
