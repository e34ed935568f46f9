/*
 * Compares each document of the current submission unit with the document that
 * GetDocumentFromApplicationScope returns for the same IdRoot, and reports mismatches between the
 * update flags and the titles. The first pass covers documents marked IsUpdate: it reports an
 * update with no earlier document, and a title update whose title equals the earlier one. The
 * second pass covers every titled document that is not a title update, and reports one whose title
 * differs from the earlier title. Each problem becomes an engine finding and an item with an error
 * code. The items are written to save_result_to only if both passes finish without an exception.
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

public class CheckCorrectnessOfDocumentDefinitionUpdatesAction : IWorkflowExtensionAction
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

    public CheckCorrectnessOfDocumentDefinitionUpdatesAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the unique identification of this extension action.
    /// </summary>
    /// <value>The extension identifier.</value>
    public string Id => ActionIds.CheckCorrectnessOfDocumentDefinitionUpdates.ToString();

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
    public string Name => "Check correctness of Document definition updates";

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

        // Success is preset to true and the error and result variables are cleared. A clean run
        // therefore leaves success true and, when save_result_to is given, an empty items element.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariablesToEmptyString(saveErrorTo, saveResultTo);

        try
        {
            var errors = new XElement("items");
            // Only documents flagged IsUpdate are examined here. A document with IsTitleUpdate but
            // without IsUpdate gets no unchanged-title check.
            foreach (var currentDocument in _submissionCache.CurrentSubmissionUnit.Documents.Where(d => d.IsUpdate))
            {
                // The lookup uses IdRoot alone. When nothing is found and IdRoot is null, the item
                // gets an empty target_id, because XAttribute throws ArgumentNullException on a
                // null value.
                var previousDocument = _submissionCache.GetDocumentFromApplicationScope(currentDocument.IdRoot);

                if (previousDocument == null)
                {
                    errors.Add(new XElement("item",
                        new XAttribute("target_id", currentDocument.IdRoot ?? string.Empty),
                        new XAttribute("error_code", "updated_document_not_found")
                    ));

                    _engine.AddFinding(action, saveSuccessTo, reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_check_document_update_not_found"),
                        false,
                        currentDocument.IdRoot ?? string.Empty
                    );
                }
                else if (currentDocument.IsTitleUpdate && previousDocument.DocumentTitle == currentDocument.DocumentTitle)
                {
                    // The sequence number comes from the submission unit that holds the earlier
                    // document. If that unit or its SequenceNumber is missing, unknown is used, so
                    // target_id reads for example doc-1|unknown.
                    string sequenceNumber = _submissionCache.GetSubmissionUnit(previousDocument.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                    errors.Add(new XElement("item",
                        new XAttribute("target_id", currentDocument.IdRoot + "|" + sequenceNumber),
                        new XAttribute("error_code", "updated_document_title_same")
                    ));

                    string finding = _engine.Localization.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed_finding",
                                                currentDocument.IdRoot,
                                                sequenceNumber
                                            );
                    _engine.AddFinding(action, saveSuccessTo, reportError,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed"),
                        false,
                        finding
                    );
                }
            }

            // This pass covers documents with or without IsUpdate. It skips title updates, which
            // were handled above, and documents without a title. A changed title here means the
            // title-update flag is missing.
            foreach (var currentDocument in _submissionCache.CurrentSubmissionUnit.Documents.Where(d => !d.IsTitleUpdate && d.DocumentTitle != null))
            {
                var previousDocument = _submissionCache.GetDocumentFromApplicationScope(currentDocument.IdRoot);
                // Having no earlier document, or an unchanged title, is not an error in this pass.
                if (previousDocument == null || previousDocument.DocumentTitle == currentDocument.DocumentTitle) continue;

                errors.Add(new XElement("item",
                    new XAttribute("target_id", currentDocument.IdRoot ?? string.Empty),
                    new XAttribute("error_code", "updated_document_no_flag")
                ));

                _engine.AddFinding(action, saveSuccessTo, reportError,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_check_document_update_missing_flag"),
                    false,
                    currentDocument.IdRoot ?? string.Empty
                );
            }

            // The result is written inside the try. After an exception, save_result_to therefore
            // keeps the empty string set at the start, and no partial items are stored.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, errors.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex)
        {
            // Findings added before the exception stay in place. HandleError receives the
            // exception together with the generic update-error text.
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_check_document_update_error"),
                ex
            );
        }
    }
}
