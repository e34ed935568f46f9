/*
 * Looks up every stored version of a document by its id and picks one that is not marked as an
 * update. It then saves an XML "document" element describing that version, with a history ordered
 * by descending sequence number. A version without the update flag is sought first among the
 * returned versions and then in the current submission unit; when neither has one, the saved
 * element is empty. Errors go to the engine's error handler.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Gets full details of a document in the current view + Application
/// </summary>
public class GetDocumentDetailsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    /// <summary>
    /// Gets the parameters supported by this workflow action
    /// </summary>
    public IEnumerable<string?> Parameters { get; } = new HashSet<string?>
    {
        "save_success_to",
        "save_error_to",
        "save_result_to",
        "report_error",
        "document_id"
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="GetDocumentDetailsAction"/> class
    /// </summary>
    public GetDocumentDetailsAction(
        IWorkflowEngine engine,
        ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    /// <summary>
    /// Gets the name of the installed extension
    /// </summary>
    public string Id => ActionIds.GetDocumentDetails.ToString();

    /// <summary>
    /// Gets the category for the installed extension
    /// </summary>
    public string Category => "VALMEMEX (eCTD 4.0)";

    /// <summary>
    /// Gets the subject category
    /// </summary>
    public string Subject => "General";

    /// <summary>
    /// Gets the name
    /// </summary>
    public string Name => "Get Document Details";

    /// <summary>
    /// Gets the license key for the extension
    /// </summary>
    public string? LicenseKey => "eCTD";

    /// <summary>
    /// Executes the workflow extension
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string documentId = parameters.GetParameterResolved("document_id", false, string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        bool reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Always reset the Save Success variable
        _engine.SetVariable(saveSuccessTo, true);

        // Clean up save locations
        _engine.SetVariablesToEmptyString(
            saveErrorTo,
            saveResultTo);

        try
        {
            var documents = _submissionCache.GetDocuments(documentId, true);
            // All three variables are assigned in both branches below.
            SubmissionUnit submissionUnit;
            Document? activeDocument;
            SubmissionUnit? createdInApplication;

            // The first returned version with IsUpdate false decides which submission unit is
            // reported; the fallback searches the current submission unit's documents by IdRoot
            // with the same rule.
            var inActiveApplication = documents.FirstOrDefault(d => !d.IsUpdate);
            if (inActiveApplication == null)
            {
                // In the fallback the same document acts as both the active document and the
                // source of defaults, and the current submission unit is reported.
                inActiveApplication = _submissionCache.CurrentSubmissionUnit.Documents.FirstOrDefault(d => d.IdRoot == documentId && !d.IsUpdate);
                activeDocument = inActiveApplication;
                submissionUnit = _submissionCache.CurrentSubmissionUnit;
            }
            else
            {
                submissionUnit = _submissionCache.GetSubmissionUnit(inActiveApplication.SubmissionUnitIdFk);
                // Declared nullable; wherever it or one of its fields is null, the fields below
                // use inActiveApplication's value instead.
                activeDocument = _submissionCache.GetDocumentFromApplicationScope(documentId);
            }

            XElement history = new XElement("history");
            var results = new List<(Document doc, SubmissionUnit submissionUnit)>();

            // Each version is paired with its own submission unit, which provides both the data
            // for its history entry and the sort key.
            foreach (var doc in documents)
            {
                var su = _submissionCache.GetSubmissionUnit(doc.SubmissionUnitIdFk);
                results.Add((doc, su));
            }

            // This ordering retrieves the newest sequence first so the Add at the end shows the oldest at the end
            foreach (var (doc, su) in results.OrderByDescending(kvp => kvp.submissionUnit.SequenceNumberInt))
            {
                // With sequences 1, 3 and 2, the entries are written in the order 3, 2, 1.
                history.Add(doc.GenerateHistoryEntry(su));
            }

            // for the overall document, get what's in the current view
            XElement documentXml = new XElement("document");
            // When no version without the update flag exists anywhere, documentXml stays an empty
            // element and is still saved below.
            if (inActiveApplication != null)
            {
                // GetDirectoryName returns null for a root path; the check on the next line treats
                // that like an empty directory.
                string fullFileReferencePath = Path.GetDirectoryName(submissionUnit.Path)!;
                // A null path gives an empty full_path element. Otherwise GetFullPath normalises
                // the combined path, so directory /data/0003 with reference m1/../m2/a.pdf gives
                // /data/0003/m2/a.pdf.
                string fullPath = string.IsNullOrEmpty(fullFileReferencePath) || string.IsNullOrEmpty(inActiveApplication.DocumentTextReferenceValue)
                                      ? null!
                                      : Path.GetFullPath(Path.Combine(fullFileReferencePath, inActiveApplication.DocumentTextReferenceValue));

                // Identifiers and sequence number come from the chosen submission unit, while
                // title, language and description prefer the active document's values.
                documentXml.Add(
                    new XElement("full_path", fullPath),
                    new XElement("application_id_root", submissionUnit.ApplicationIdRoot),
                    new XElement("application_id_extension", submissionUnit.ApplicationIdExtension),
                    new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
                    new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
                    new XElement("application_type_code", submissionUnit.ApplicationCode),
                    new XElement("sequence_number", submissionUnit.SequenceNumber),
                    new XElement("title", activeDocument?.DocumentTitle ?? inActiveApplication.DocumentTitle),
                    new XElement("language", activeDocument?.DocumentTextLanguage ?? inActiveApplication.DocumentTextLanguage),
                    new XElement("description", activeDocument?.DocumentTextDescriptionValue ?? inActiveApplication.DocumentTextDescriptionValue),
                    history);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Always written as single-line XML, unlike the study view action, which offers an
                // indent option.
                _engine.SetVariableWithIndirection(saveResultTo, documentXml.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception error)
        {
            // Handler the error
            _engine.HandleError(
                action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_get_document_details_error"),
                error);
        }
    }
}
