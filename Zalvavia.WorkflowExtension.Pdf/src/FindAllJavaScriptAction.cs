/*
 * Scans every indirect object of a PDF for dictionaries with a /JS or /JavaScript entry and
 * reports documents that contain JavaScript. Execute resets the output variables, skips ignored
 * documents, loads the file through the shared context and walks the objects. It collects a detail
 * line for each hit, plus any non-empty script text. When JavaScript is found it sets the result
 * variable, optionally writes the details to a file and adds a finding unless findings are hidden.
 * With ignore_js_leftovers set, only /JS entries that resolve to non-empty script text count.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using static Zalvavia.Workflow.Extension.Pdf.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Scan Javascript in pdf documents.
/// </summary>
public class FindAllJavaScriptAction : PdfiumAction, IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public FindAllJavaScriptAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<FindAllJavaScriptAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    /// <summary>
    /// Initialize <see cref="IEnumerable{T}"/> of parameter names.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "show_ignored",
        "hide_findings",
        "save_result_to",
        "report_text",
        "save_details_to_file",
        "save_success_to",
        "save_error_to",
        "ignore_js_leftovers",
    };

    /// <inheritdoc />
    public virtual string Id => ActionIds.FindAllJavaScript.ToString();

    /// <inheritdoc />
    public virtual string Category => "PDFIUM";

    /// <inheritdoc />
    public string Subject => "Misc";

    /// <inheritdoc />
    public string Name => "Check for any Javascript";

    /// <inheritdoc />
    public string LicenseKey => "PDF";

    /// <inheritdoc />
    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A missing pdf parameter becomes an empty string; ignore_file_list has no default here.
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoredFiles = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var ignoreJSLeftovers = _engine.BoolFromString(parameters.GetParameterResolved("ignore_js_leftovers", false, "false"));
        var resultVar = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
        var errorFile = parameters.GetParameterResolved("save_details_to_file", false, string.Empty).Trim();
        var successVar = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var errorVar = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

        // Erase all output variables first
        if (!string.IsNullOrEmpty(errorVar))
        {
            _engine.SetVariable(errorVar, string.Empty);
        }

        if (!string.IsNullOrEmpty(resultVar))
        {
            _engine.SetVariable(resultVar, string.Empty);
        }

        // Success starts as "true". It drops to "false" for ignored documents, a missing file, or
        // through HandleError for other load failures; finding JavaScript does not change it.
        if (!string.IsNullOrEmpty(successVar))
        {
            _engine.SetVariable(successVar, "true");
        }

        var implIndex = parameters.GetImplementationIndex();

        if (_context.IgnoreThisDocument(action, implIndex, true, file, ignoredFiles, showIgnored, _logger))
        {
            if (!string.IsNullOrEmpty(successVar))
            {
                _engine.SetVariable(successVar, "false");
            }

            return;
        }

        PdfDocument doc;

        try
        {
            doc = _context.LoadPdfFile(_compatMode, file, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // A missing file only sets success to "false". Other load errors go through
            // HandleError with both variable names and the file in the message.
            if (!ex.PdfFileNotFound(file))
            {
                _engine.HandleError(
                    action,
                    successVar,
                    errorVar,
                    !hideFindings,
                    string.Empty,
                    $"Document could not be opened: {file}");
            }
            else if (!string.IsNullOrEmpty(successVar))
            {
                _engine.SetVariable(successVar, "false");
            }
            return;
        }

        using (doc)
        {
            var foundJavascript = false;
            var details = new List<string>();

            // enumerate all indirect objects and find dictionary with "Type" = "Action" and "S" = "JavaScript"
            foreach (var dict in doc.EnumerateIndirectObjects()
                     .Select(obj => obj.Resolve())
                     .Where(obj => obj is not null && obj.GetObjectType() == PdfObjectType.Dictionary)
                     .Select(obj => obj?.AsDictionary()))
            {
                // Objects were resolved first and non-dictionaries dropped. Any dictionary with a
                // /JS key is a hit unless ignore_js_leftovers is set, and its object number is
                // recorded in the details even when the script turns out empty.
                var obj = dict?.GetValue("JS");
                if (obj is not null)
                {
                    if (!ignoreJSLeftovers)
                    {
                        foundJavascript = true;
                    }

                    details.Add($"{Environment.NewLine}/JS at object number {obj.GetObjNum()}");

                    // A /JS value also counts when it resolves to a string or stream with
                    // non-empty text, even when leftovers are ignored; the text is added to the
                    // details after its object-number line.
                    obj = obj.Resolve();
                    if ((obj is not null && obj.GetObjectType() == PdfObjectType.String) || (obj is not null && obj.GetObjectType() == PdfObjectType.Stream))
                    {
                        var data = obj.GetText();

                        // count any non-empty length script
                        if (!string.IsNullOrEmpty(data))
                        {
                            foundJavascript = true;
                            details.Add(data);
                        }
                    }
                }

                obj = dict?.GetValue("JavaScript");
                // With ignore_js_leftovers set, the /JavaScript key is skipped entirely.
                if (!ignoreJSLeftovers && obj is not null)
                {
                    obj = obj.Resolve();
                    // A /JavaScript value is recorded only when it resolves to a dictionary.
                    if (obj is not null && obj.GetObjectType() == PdfObjectType.Dictionary)
                    {
                        var foundDescription = obj.AsDictionary();

                        // count any non-empty length script description
                        if ((foundDescription is not null && foundDescription.GetSize() > 0) || !ignoreJSLeftovers)
                        {
                            details.Add($"{Environment.NewLine}/JavaScript at object number {obj.GetObjNum()}");
                            foundJavascript = true;
                        }
                    }
                }
            }

            if (foundJavascript)
            {
                if (!string.IsNullOrEmpty(resultVar))
                {
                    _engine.SetVariable(resultVar, "JavaScript");
                }

                // Details are written only when JavaScript was found; File.CreateText replaces any
                // existing file at that path.
                if (!string.IsNullOrEmpty(errorFile))
                {
                    try
                    {
                        using var writer = File.CreateText(errorFile);
                        // Each detail entry ends with "|" and a CRLF. The object-number entries
                        // also begin with Environment.NewLine, so they follow an extra line break.
                        writer.NewLine = "|\r\n";
                        foreach (var line in details)
                        {
                            writer.WriteLine(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A write failure is only logged; it changes neither the success nor the
                        // error variable, nor the finding.
                        _logger.LogError(ex, $"Could not save details to file {errorFile}");
                    }

                }
            }

            // if there is something to report...
            if (foundJavascript && !hideFindings && string.IsNullOrEmpty(reportText))
            {
                // As in the other checks, the finding names either the file or report_text, never
                // both.
                _engine.Reporting.AddFinding(
                    action,
                    null,
                    null,
                    "Documents with Javascript",
                    false,
                    false,
                    false,
                    file);
            }

            if (foundJavascript && !hideFindings && !string.IsNullOrEmpty(reportText))
            {
                _engine.Reporting.AddFinding(
                    action,
                    null,
                    null,
                    "Documents with Javascript",
                    false,
                    false,
                    false,
                    reportText);
            }
        }
    }
}
