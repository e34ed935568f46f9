/*
 * Collects the digital signatures of a PDF, optionally verifying each one against the file bytes.
 * It stores the result as XML in a workflow variable named by save_result_to plus an underscore.
 * GetSignature and GetSignatureVerified each turn one library signature into a PdfSignature,
 * returning null when every field is empty. Execute chooses between them by check_validity and
 * drops nulls and per-signature failures. Execute resets the result and success variables, checks
 * the ignore list and file existence, then loads the document. Success is set to "true" only after
 * serialization; any later failure goes to HandleError with the exception.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.Extensions;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using IWorkflowExtensionAction = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowExtensionAction;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindSignaturesAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindSignaturesAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.FindSignatures.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Protection";

    public string Name => "PDF signatures";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "show_ignored", "check_validity", "save_result_to", "save_success_to", "save_errors_to", "report_errors" };

    /// <summary>
    /// Builds a signature record without verification: one PdfSigner per certificate from
    /// GetSignerCertificates2, with no validation result attached.
    /// </summary>
    private PdfSignature? GetSignature(Zalvavia.PDFiumCore.PdfSignature signature)
    {
        var subFilter = signature.GetSubFilter();
        // The return value of TryGetPdfDate is ignored; whatever it leaves in time is kept, and a
        // null time counts as empty at the check below.
        signature.GetTime().TryGetPdfDate(out var time);
        var reason = signature.GetReason();
        var signers = signature.GetSignerCertificates2().Select(cert =>
            new PdfSigner(
                cert
                )
            ).ToArray();

        // A signature with no sub-filter, time, reason or signers returns null, and Execute
        // filters it out of the result.
        if (string.IsNullOrEmpty(subFilter) && time == null && string.IsNullOrEmpty(reason) && !signers.Any())
        {
            return null;
        }

        return new PdfSignature()
        {
            SubFilter = subFilter,
            Time = time,
            Reason = reason,
            Signers = signers
        };
    }

    /// <summary>
    /// Same as GetSignature, but the signers come from verifying the signature against
    /// documentStream. The stream must stay open until the signers array has been built.
    /// </summary>
    private PdfSignature? GetSignatureVerified(Zalvavia.PDFiumCore.PdfSignature signature, Stream documentStream)
    {
        var subFilter = signature.GetSubFilter();
        signature.GetTime().TryGetPdfDate(out var time);
        var reason = signature.GetReason();

        // Each tuple pairs a signer with the exception that stopped verification. A null exception
        // gives a default validation result; otherwise the exception's message is stored in the
        // result.
        var signers = signature
            .Verify2(documentStream)
            .Select(t => t.doesntVerify == null ?
                new PdfSigner(
                    t.signer,
                    new PdfSignatureValidationResult()
                    )
                :
                new PdfSigner(
                    t.signer,
                    new PdfSignatureValidationResult(t.doesntVerify.Message)
                    )
            )
            .ToArray();

        if (string.IsNullOrEmpty(subFilter) && time == null && string.IsNullOrEmpty(reason) && !signers.Any())
        {
            return null;
        }

        return new PdfSignature()
        {
            SubFilter = subFilter,
            Time = time,
            Reason = reason,
            Signers = signers
        };
    }

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var checkValidity = _engine.BoolFromString(parameters.GetParameter("check_validity", "false"));
        var saveVariableResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var saveVariableSuccess = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveVariableErrors = parameters.GetParameterResolved("save_errors_to", false, string.Empty).Trim();
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));

        // The result is cleared and success set to "false" up front, so every early exit leaves
        // these values rather than ones from an earlier run.
        if (!string.IsNullOrEmpty(saveVariableResult))
        {
            _engine.SetVariable(saveVariableResult, string.Empty);
        }

        if (!string.IsNullOrEmpty(saveVariableSuccess))
        {
            _engine.SetVariable(saveVariableSuccess, "false");
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFileList, showIgnored, _logger))
        {
            return;
        }

        // Unlike the sibling actions, a missing file is reported through HandleError here, as long
        // as report_errors is set, and the error variable receives a fixed message.
        if (!File.Exists(file))
        {
            _logger.LogError("File not found:{0}", file);

            _engine.HandleError(
                action,
                saveVariableSuccess,
                string.Empty,
                reportErrors,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                file
                );

            if (!string.IsNullOrEmpty(saveVariableErrors))
            {
                _engine.SetVariable(saveVariableErrors, "Could not open document");
            }

            return;
        }

        try
        {
            PdfDocument? pdf;

            try
            {
                pdf = _context.LoadPdfFile(_compatMode, file);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);

                _engine.HandleError(
                    action,
                    saveVariableSuccess,
                    saveVariableErrors,
                    reportErrors,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened")

                    , file);

                return;
            }

            var result = new PdfSignatureInformation();

            using (var document = pdf)
            {
                // The file is opened a second time for verification only when check_validity is
                // true; otherwise docStream is null and only GetSignature is called.
                using (var docStream = checkValidity ? File.OpenRead(file) : null)
                {
                    // ToArray runs inside both using blocks, so all signatures are read and
                    // verified while the document and stream are still open.
                    result.Signatures = document.EnumerateSignatures().Select(sig =>
                    {
                        try
                        {
                            return checkValidity ? GetSignatureVerified(sig, docStream!) : GetSignature(sig);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one signature is logged as a warning and yields null,
                            // so the remaining signatures are still collected.
                            _logger.LogWarning(ex, "Error in PDF analysis (pdfium): {0}", file);

                            return null;
                        }
                    }).Where(sig => sig != null).Cast<PdfSignature>().ToArray();
                }

                // Serialization happens after the document is disposed and works only on the
                // collected PdfSignatureInformation.
                XmlSerializer serializer = new(typeof(PdfSignatureInformation));

                using (StringWriter writer = new())
                {
                    serializer.Serialize(writer, result);

                    if (!string.IsNullOrEmpty(saveVariableResult))
                    {
                        // The result variable holds the name of a second variable that holds the
                        // XML. For example, save_result_to "sig" sets sig to "sig_" and sig_ to
                        // the serialized document.
                        _engine.SetVariable(saveVariableResult, saveVariableResult + "_");
                        _engine.SetVariable(saveVariableResult + "_", writer.ToString());
                    }

                    if (!string.IsNullOrEmpty(saveVariableSuccess))
                    {
                        // Success becomes "true" only after serialization completes.
                        _engine.SetVariable(saveVariableSuccess, "true");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure outside the load step, such as opening the stream or serializing, is
            // passed to HandleError together with the exception.
            _engine.HandleError(
                    action,
                    saveVariableSuccess,
                    saveVariableErrors,
                    reportErrors,
                    string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"),
                    ex
                    );
        }
    }
}
