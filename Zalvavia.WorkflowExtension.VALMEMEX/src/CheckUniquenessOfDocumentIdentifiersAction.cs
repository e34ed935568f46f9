/*
 * Checks that Document identifiers in the current submission unit are unique, and reports each
 * duplicate as an engine finding and as an item in an XML result. Execute filters the unit's
 * documents and groups them by IdRoot once, then uses that grouping twice. The first pass reports
 * ids repeated inside the unit. The second looks each non-empty id up through the submission cache
 * and reports any match found there. Exceptions end the run through the engine's error handler.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;
#pragma warning disable CS1591

public class CheckUniquenessOfDocumentIdentifiersAction(IWorkflowEngine engine, ISubmissionCacheConfiguration submissionCacheConfiguration, ISubmissionCache submissionCache) : IWorkflowExtensionAction
{
    private readonly ISubmissionCache _submissionCache = submissionCache;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_success_to",
                                                                           "save_error_to",
                                                                           "save_result_to",
                                                                           "report_error",
                                                                           "ignore_possible_updates" };

    public string Id => ActionIds.CheckUniquenessOfDocumentIdentifiers.ToString();

    public string Category => "VALMEMEX (eCTD 4.0)";

    public string Subject => "General";

    public string Name => "Check uniqueness of Document identifiers";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action,
                        IActionParameters parameters)
    {
        // With ignore_possible_updates on, documents whose DocumentTextReferenceValue is null are
        // also left out of both passes; updates are always left out.
        var ignorePossibleUpdates = engine.BoolFromString(parameters.GetParameterResolved("ignore_possible_updates", false, "false").Trim());

        var res_success = parameters.GetParameterResolved("save_success_to").Trim();
        var res_error = parameters.GetParameterResolved("save_error_to").Trim();
        var res_result = parameters.GetParameterResolved("save_result_to").Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success starts as true, and error and result are emptied before any check runs, so
        // earlier values are not left behind.
        engine.SetVariable(res_success, true);

        engine.SetVariablesToEmptyString(res_error,
                                         res_result);

        try
        {
            var doc = new XElement("items");

            // Group by id_root => duplicate id_root

            var list = (from document in _submissionCache.CurrentSubmissionUnit.Documents.Where(d => !d.IsUpdate && (!ignorePossibleUpdates || d.DocumentTextReferenceValue != null))
                        group document by document.IdRoot).ToList();

            // The grouping is materialised with ToList so both passes share it. Example: ids X, X,
            // Y and one null give groups X(2), Y(1) and null(1), and this pass reports only X.
            foreach (var duplicateId in (from d in list
                                         where d.Count() > 1
                                         select d.Key))
            {
                // A null IdRoot group becomes an empty target_id; here target_id holds only the
                // id, unlike the global finding.
                doc.Add(new XElement("item",
                                     new XAttribute("target_id", duplicateId ?? string.Empty),
                                     new XAttribute("error_code", "duplicated_document_submission_unit")));

                WorkflowEngineExtension.AddFinding(engine,
                                                   action,
                                                   res_success,
                                                   reportError,
                                                   engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_in_submission_unit"),
                                                   false,
                                                   (duplicateId ?? string.Empty));
            }

            // Every distinct non-empty IdRoot, repeated ones included, is looked up once; in the
            // example X and Y are checked and the null group is skipped.
            foreach (var documentId in from d in list
                                       select d.Key into d
                                       where !string.IsNullOrEmpty(d)
                                       select d)
            {
                // A non-null result is reported as duplicated_document_global; null means no match
                // and no finding.
                var documentRes = _submissionCache.GetDocument(documentId, false);

                if (documentRes is not null)
                {
                    var documentSubmissionUnit = _submissionCache.GetSubmissionUnit(documentRes.SubmissionUnitIdFk);

                    // target_id joins the id with the application identifier and sequence number
                    // of the document's submission unit, separated by '|' and without a code.
                    doc.Add(new XElement("item",
                                         new XAttribute("target_id", $"{documentId}|{submissionCacheConfiguration.GetApplicationIdentifier(documentSubmissionUnit)}|{documentSubmissionUnit.SequenceNumber}"),
                                         new XAttribute("error_code", "duplicated_document_global")));

                    string innerMessage = engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global_finding", [documentId, submissionCacheConfiguration.GetApplicationIdentifier(documentSubmissionUnit), documentSubmissionUnit.SequenceNumber]);

                    WorkflowEngineExtension.AddFinding(engine,
                                                       action,
                                                       res_success,
                                                       reportError,
                                                       engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global"),
                                                       false,
                                                       innerMessage);
                }
            }

            // Stored as unformatted single-line XML, and only when a result variable was named.
            if (!string.IsNullOrEmpty(res_result))
                engine.SetVariableWithIndirection(res_result,
                                                  doc.ToString(SaveOptions.DisableFormatting));
        }
        catch (Exception ex)
        {
            // An exception skips the remaining checks and the writing of the result XML, while
            // findings already added remain.
            engine.HandleError(action,
                               res_success,
                               res_error,
                               reportError,
                               string.Empty,
                               engine.Localization.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_error"),
                               ex);
        }
    }
}
#pragma warning restore CS1591
