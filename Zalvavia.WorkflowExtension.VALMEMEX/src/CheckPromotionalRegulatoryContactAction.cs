/*
 * Reports when no submission unit, earlier or current, lists a contact with the required code.
 * Units from the submission cache are combined with the current unit and their contacts flattened.
 * If none matches, a single item and finding keyed by the application identifier are produced. The
 * XML result is stored when a result variable is given, and exceptions go to the engine's error
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Check if promotional labeling and advertising regulatory contact has been provided action.
/// </summary>
/// <seealso cref="IWorkflowExtensionAction" />
public class CheckPromotionalRegulatoryContactAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to", "save_error_to", "save_result_to", "report_error" };

    /// <inheritdoc/>
    public string Id => ActionIds.CheckPromotionalRegulatoryContact.ToString();

    /// <inheritdoc/>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <inheritdoc/>
    public string Subject => "FDA";

    /// <inheritdoc/>
    public string Name => "Check if promotional labeling and advertising regulatory contact has been provided";

    /// <inheritdoc/>
    public string? LicenseKey => "eCTD";

    /// <inheritdoc/>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Output names default to an empty string and are trimmed. report_error defaults to
        // "false".
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Assume success, set to false on error
        engine.SetVariable(saveSuccessTo, true);
        // Clears error and result outputs so a passing run leaves no stale values.
        engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            // Holds at most one item, since the check runs once per submission rather than per
            // contact.
            var items = new XElement("items");
            // The current unit is appended to the cached units before flattening, so its contacts
            // are searched too. All returns true on an empty sequence, so units without any
            // contacts are reported as missing the contact.
            if (submissionCache.GetSubmissionUnits(null, null, false).Append(submissionCache.CurrentSubmissionUnit).SelectMany(submissionUnit => submissionUnit.Contacts).All(c => c.Code != "us_submission_contact_type_4"))
            {
                // target_id is just the application identifier of the current unit. The same value
                // fills the localized finding text.
                items.Add(new XElement("item", new XAttribute("target_id", submissionCacheConfiguration.GetApplicationIdentifier(submissionCache.CurrentSubmissionUnit)), new XAttribute("error_code", "promotional_contact_not_found")));
                var finding = engine.Localization.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found_finding", submissionCacheConfiguration.GetApplicationIdentifier(submissionCache.CurrentSubmissionUnit));
                WorkflowEngineExtension.AddFinding(engine, action, saveSuccessTo, reportError, engine.Localization.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found"), false, finding);
            }

            // With no result variable the item is discarded, but the finding has already been
            // raised.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Stores "<items />" when the contact was found.
                engine.SetVariableWithIndirection(saveResultTo, items.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // Any exception skips the result write and is passed to HandleError with the output
            // variables and reportError.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, engine.Localization.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_error"), ex);
        }
    }
}
