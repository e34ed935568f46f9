/*
 * Reports text on the selected pages of a PDF whose effective font size is below a required
 * minimum. CheckFontSize yields each text object's size scaled by its matrix, together with its
 * text, and skips pieces shorter than a minimum trimmed length. Execute validates the size
 * parameters under US-English culture and filters the sizes that are strictly smaller and
 * positive. It collects page numbers and, when some output needs them, an XML tree of page
 * elements holding text children with a font_size attribute. The result can go to a file, a
 * variable, per-text findings or one summary finding listing the pages.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.PdfiumLib;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindPagesWithSmallFontsAction(
    IWorkflowEngine engine,
    Backbones.IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindPagesWithSmallFontsAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Names of the parameters Execute reads. min_font_size is required as an integer, and
    /// min_text_length falls back to 5 when it cannot be parsed.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "pdf",
        "ignore_file_list",
        "pages",
        "show_ignored",
        "save_result_to_var",
        "save_result_to_file",
        "show_in_report",
        "save_error_to",
        "save_success_to",
        "report_error",
        "min_font_size",
        "min_text_length",
        "include_details"
    };

    public virtual string Id => ActionIds.FindPagesWithSmallFonts.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Pages";
    public string Name => "Find pages with small fonts";
    public string LicenseKey => "PDF";
    /// <summary>
    /// Returns an empty list for a negative minimum. For each text object that reports a font size,
    /// the size is multiplied by the matrix's d component, so a size of 10 with d = 0.5 yields 5. A
    /// text page is loaded inside the loop to read that object's text.
    /// </summary>
    private IEnumerable<(float, string)> CheckFontSize(PdfPage page, int iMinFontSize, int iFontCheckWindow)
    {
        var result = new List<(float, string)>();
        if (iMinFontSize < 0)
            return result;

        foreach (var pageObject in page.EnumerateObjects())
        {
            using (pageObject)
            {
                // Non-text objects and text objects without a readable font size are skipped.
                if (pageObject.GetPageObjectType() != PdfPageObjectType.Text 
                    || !pageObject.GetFontSize(out var fontSize))
                {
                    continue;
                }
                
                var transformedFontSize = fontSize;
                // With no matrix the raw font size is kept; only the d component of the matrix is
                // applied.
                if (pageObject.GetMatrix() is { } matrix)
                {
                    transformedFontSize = transformedFontSize * matrix.d;
                }

                using (var textPage = page.LoadTextPage())
                {
                    var text = textPage?.GetObjectText(pageObject);
                    // Short fragments are skipped after trimming. With a window of 5, "  ab "
                    // trims to "ab" (length 2) and is dropped. A window of 0 or less drops only
                    // empty text.
                    if (string.IsNullOrEmpty(text)
                        || text.Trim().Length < iFontCheckWindow)
                    {
                        continue;
                    }

                    result.Add((transformedFontSize, text));
                }
            }
        }

        return result;
    }

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var pdf = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var txtIgnoreFile = parameters.GetParameter("ignore_file_list");
        var sPages = parameters.GetParameterResolved("pages");
        var bShowIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var outputVar = parameters.GetParameter("save_result_to_var", string.Empty);
        var outputFile = parameters.GetParameterResolved("save_result_to_file");
        var bReportResults = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));
        var errorVar = parameters.GetParameterResolved("save_error_to");
        var successVar = parameters.GetParameterResolved("save_success_to");
        var bErrorReport = _engine.BoolFromString(parameters.GetParameterResolved("report_error", "false"));
        var fontSize = parameters.GetParameterResolved("min_font_size");
        var windowSize = parameters.GetParameterResolved("min_text_length");
        var bReportFindings = _engine.BoolFromString(parameters.GetParameterResolved("include_details", "false"));
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, txtIgnoreFile, bShowIgnored, _logger))
        {
            return;
        }
        PdfDocument pdfDocument;
        try
        {
            pdfDocument = _context.LoadPdfFile(_compatMode, pdf);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            _engine.HandleError(action, successVar, errorVar, bErrorReport, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
            if (!string.IsNullOrEmpty(errorVar))
            {
                _engine.SetVariable(errorVar, "Could not open document");
            }
            return;
        }

        using (pdfDocument)
        {
            var currCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
            try
            {
                // Clears the error variable once the document has opened. A load failure sets it
                // instead, in the catch above.
                if (!string.IsNullOrEmpty(errorVar))
                {
                    _engine.SetVariable(errorVar, string.Empty);
                }
                // -1 marks a missing value. The window default of 5 applies only when
                // min_font_size is given but min_text_length does not parse.
                var iFontCheckWindow = -1;
                var iMinFontSize = -1;
                if (!string.IsNullOrEmpty(fontSize))
                {
                    if (!Int32.TryParse(windowSize, out iFontCheckWindow))
                    {
                        iFontCheckWindow = 5;
                    }
                    if (!Int32.TryParse(fontSize, out iMinFontSize))
                    {
                        iMinFontSize = -1;
                    }
                }
                // Missing, unparsable or explicitly "-1" sizes stop the action before the success
                // flag is set. Other negative sizes pass this check, and CheckFontSize then
                // returns nothing for them.
                if (iMinFontSize == -1)
                {
                    _engine.HandleError(action, successVar, errorVar, bErrorReport, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_size_parameter_error", "Font size value missing or invalid"));
                    return;
                }
                if (!string.IsNullOrEmpty(successVar))
                {
                    _engine.SetVariable(successVar, "true");
                }
                var resultXml = new XmlDocument();
                resultXml.AppendChild(resultXml.CreateElement("root"));
                var lPages = new List<string>();
                // Scan errors are reported here, and the partial XML and page list are still saved
                // and reported below.
                try
                {
                    var pageCount = pdfDocument.GetPageCount();
                    var selectedPages = PageSelection.TryParse(sPages, pageCount, out var selectedPagesSelection)
                        ? selectedPagesSelection
                        : new PageSelection(true, pageCount);
                    
                    for (var iPage = 0; iPage < pageCount; iPage++)
                    {
                        if (selectedPages.IsPageSelected(iPage))
                        {
                            using (var page = pdfDocument.LoadPage(iPage))
                            {
                                XmlNode pageNode = null;
                                foreach (var (currentFontSize, text) in CheckFontSize(page, 
                                    iMinFontSize, iFontCheckWindow))
                                {
                                    // A size must be strictly below the minimum and above zero.
                                    // With a minimum of 8, 7.5 counts while 8 and a negative
                                    // scaled size do not.
                                    if (currentFontSize < iMinFontSize && currentFontSize > 0)
                                    {
                                        // Pages are visited in ascending order, so lPages holds
                                        // unique page numbers in ascending order.
                                        if (!lPages.Contains($"{iPage + 1}"))
                                        {
                                            lPages.Add($"{iPage + 1}");
                                        }

                                        // Text nodes are built only when a file, a variable or
                                        // detailed findings will use them. With only
                                        // show_in_report, the XML stays an empty root while lPages
                                        // still fills.
                                        if ((!string.IsNullOrEmpty(outputFile) ||
                                                !string.IsNullOrEmpty(outputVar)) ||
                                            bReportFindings)
                                        {
                                            pageNode ??= resultXml.DocumentElement.AppendChild(
                                                XmlHelper.Child(resultXml, "page", string.Empty, 
                                                    XmlHelper.Attr(resultXml, "number", $"{iPage + 1}")));
                                            // The raw text is made XML-compliant, with " " as the
                                            // replacement, before being stored as element content.
                                            pageNode.AppendChild(XmlHelper.Child(resultXml, "text",
                                                XmlHelper.MakeStringXmlCompliant(text, " "),
                                                XmlHelper.Attr(resultXml, "font_size", $"{currentFontSize}")));
                                        }
                                    }
                            
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, successVar, errorVar, bErrorReport, string.Empty, $"Error processing: {pdf}", ex);
                }

                if (!string.IsNullOrEmpty(outputFile))
                {
                    try
                    {
                        resultXml.Save(outputFile);
                    }
                    catch (Exception exception)
                    {
                        _engine.HandleError(action, successVar, errorVar, bErrorReport, string.Empty, $"Error saving text to : {outputFile}", exception);
                    }
                }
                if (!string.IsNullOrEmpty(outputVar))
                {
                    _engine.SetVariableWithIndirection(outputVar, resultXml.OuterXml);
                }
                // Detailed findings take precedence over the summary: one finding per text node,
                // carrying its page number, its font size and its text.
                if (bReportFindings)
                {
                    foreach (XmlNode pageNode in resultXml.SelectNodes("//page"))
                    {
                        foreach (XmlNode textNode in pageNode.SelectNodes("text"))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_size_error", "Font size smaller than ") + fontSize, false, false,  false,
                                pageNode.Attributes["number"].Value,
                                textNode.Attributes["font_size"].Value,
                                textNode.InnerText
                            );
                        }
                    }
                }
                else if (bReportResults && lPages.Count > 0)
                {
                    // Uses the same range formatting as the margin summary: ["1","-1","3"] from
                    // OptimizeSummary becomes "1-3".
                    var summary = "";
                    lPages = Common.OptimizeSummary(lPages, _logger);
                    foreach (var p in lPages)
                    {
                        summary += p.Equals("-1") && !summary.EndsWith("-") ? "-" : p.Equals("-1") && summary.EndsWith("-") ? "" : $"{p}, ";
                    }
                    if (summary.EndsWith(", "))
                        summary = summary.Remove(summary.Length - 2);
                    summary = summary.Replace(",-", "-");
                    summary = summary.Replace(", -", "-");
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_size_error", "Pages with Font size smaller than ") + fontSize, false, false,  false,
                        pdf, summary);
                }

                // Returning inside the try still runs the finally block that restores the culture.
                return;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = currCulture;
            }
        }
    }
}
