/*
 * Finds keywords in the current submission unit that are not flagged IsUpdate but whose display
 * name differs from that of the keyword GetKeyword returns for the same code system and code,
 * where both have the same Type. Each such keyword becomes an engine finding and a
 * keyword_update_not_marked item in an items element. The element is written to save_result_to
 * only if the loop completes without an exception, and any exception goes to HandleError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckCorrectnessOfKeywordDefinitionUpdatesAction : IWorkflowExtensionAction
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

    public CheckCorrectnessOfKeywordDefinitionUpdatesAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the unique identification of this extension action.
    /// </summary>
    /// <value>The extension identifier.</value>
    public string Id => ActionIds.CheckCorrectnessOfKeywordDefinitionUpdates.ToString();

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
    public string Name => "Check correctness of Keyword definition updates";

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

        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);
        try
        {
            var errors = new XElement("items");
            // Keywords already flagged IsUpdate are left out, so only an unmarked change can be
            // reported.
            foreach (var currentKeyword in _submissionCache.CurrentSubmissionUnit.Keywords.Where(k => !k.IsUpdate))
            {
                // A keyword without a display name has nothing to compare. Skipping it also keeps
                // the Equals call below from running on null.
                if (currentKeyword.ValueDisplayNameValue == null) continue;

                // The comparison keyword is looked up by value code system and value code. When
                // nothing is found, the keyword is not reported.
                var matchingCurrentCopyKeyword = _submissionCache.GetKeyword(currentKeyword.ValueCodeSystem, currentKeyword.ValueCode);

                // All three conditions must hold: a match exists, the display names differ by
                // Equals, and the Type values are equal. A match with a different Type is not
                // reported even when its name changed.
                if (matchingCurrentCopyKeyword != null && !currentKeyword.ValueDisplayNameValue.Equals(matchingCurrentCopyKeyword.ValueDisplayNameValue) && currentKeyword.Type.Equals(matchingCurrentCopyKeyword.Type))
                {

                    // target_id joins the identifier, the new display name and the stored display
                    // name with pipes, for example kw-1|New name|Old name.
                    errors.Add(new XElement("item",
                            new XAttribute("target_id", $"{currentKeyword.Identifier}|{currentKeyword.ValueDisplayNameValue}|{matchingCurrentCopyKeyword.ValueDisplayNameValue}"),
                            new XAttribute("error_code", "keyword_update_not_marked")
                        ));

                    // The finding text receives, in this order, the code, the code system, the new
                    // display name and the stored display name.
                    string finding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_keyword_update_not_marked_finding",
                                            currentKeyword.ValueCode,
                                            currentKeyword.ValueCodeSystem,
                                            currentKeyword.ValueDisplayNameValue,
                                            matchingCurrentCopyKeyword.ValueDisplayNameValue
                                        );
                    _engine.AddFinding(action, saveSuccessTo, reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_check_keyword_update_not_marked"),
                        false,
                        finding
                    );
                }

            }

            // Written only inside the try; after an exception, save_result_to keeps the empty
            // string set at the start.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, errors.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // Findings already added stay in place. HandleError receives the exception together
            // with the generic keyword-update error text.
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_check_keyword_update_error"),
                ex
            );
        }
    }
}
