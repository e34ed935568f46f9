/*
 * Checks the fill color of text objects on selected PDF pages against configured body-text and
 * hyperlink colors, and can recolor mismatches and write the document back in place. Execute reads
 * its parameters, loads the document and gathers expected colors from every parameter whose name
 * starts with color_for_text or color_for_hyperlinks. It then calls CheckFontColor for each
 * selected page and sorts the returned tuples into two page-number lists and, when details are
 * wanted, an XML tree of page elements with text and hyperlink children. The XML goes to a file or
 * variable, and corrected documents are saved to a side file that replaces the source in the
 * finally block. Findings are reported either one per object or as page-range summaries, with the
 * thread culture switched for the run and restored at the end.
 */
using System.Xml;
using System.Threading;
using System.Linq;
using System;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using System.IO;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.Pdf;
public class FindPagesWithIncorrectFontColorsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindPagesWithIncorrectFontColorsAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Hides the inherited Parameters with its own name set. Execute matches color_for_text and
    /// color_for_hyperlinks by prefix, so any further parameter whose name begins with either is
    /// also read as an expected color.
    /// </summary>
    public new IEnumerable<string> Parameters { get; } = new HashSet<string>() { "pdf", "ignore_file_list", "pages",           //source + ignore list
                                                                                     "show_ignored",            //find
                                                                                     "save_result_to_var", "save_result_to_file", "show_in_report",  "save_error_to", "save_success_to", "report_error", // out
                                                                                     "color_for_text", "color_for_hyperlinks", "color_tolerance", "min_text_length", "rectify_hyperlink_color", "rectify_text_color", "include_details"};

    /// <summary>
    /// The identifier is the enum member's name turned into a string by ToString.
    /// </summary>
    public virtual string Id => ActionIds.FindPagesWithIncorrectFontColors.ToString();
    public virtual string Category => "PDFIUM";

    public string Subject => "Pages";
    public string Name => "Find pages with incorrect font colors";

    public string LicenseKey => "PDF";

    /// <summary>
    /// Finds the text objects of a PDF page whose fill color does not match the expected text or hyperlink colors.
    /// </summary>
    /// <param name="page">The PDF page to analyze.</param>
    /// <returns>The fill color, whether the text is part of a hyperlink, and the text of each mismatching object.</returns>
    private IEnumerable<(PdfColor, bool, string)> CheckFontColor(PdfPage page, List<PdfColor> colorText, List<PdfColor> colorHyperlinks, double tolerance, int iFontCheckWindow, bool makeCorrectionsText, bool makeCorrectionsHyperlinks)
    {
        // Results are collected eagerly into a list rather than yielded, so every page object has
        // been read and disposed before the caller sees any tuple.
        var colors = new List<(PdfColor, bool, string)>();
        foreach (var pageObject in page.EnumerateObjects())
        {
            // Each enumerated object is disposed once it has been inspected, including when a
            // continue leaves the block early.
            using (pageObject)
            {
                if (pageObject.GetPageObjectType() == PdfPageObjectType.Text)
                {
                    var textBounds = pageObject.GetBounds();
                    // Text without bounds or with empty bounds is skipped, because it could not be
                    // tested against link rectangles.
                    if (textBounds is null || textBounds.Value.IsEmpty()) continue;

                    // A missing fill color becomes PdfColor.Empty, which is then compared by
                    // distance like any other color.
                    var fillColor = pageObject.GetFillColor() ?? PdfColor.Empty;

                    // Text counts as hyperlink text when its bounds intersect the rectangle of any
                    // link on the page; partial overlap is enough, and links are enumerated again
                    // for every text object.
                    if (page.EnumerateLinks().Any(link =>
                    {
                        var linkRect = link.GetAnnotRect();
                        if (linkRect is null)
                            return false;
                        return linkRect.Value.IntersectsWith(textBounds.Value);
                    }))
                    {
                        // The text is part of a hyperlink
                        if (colorHyperlinks.Any() && !colorHyperlinks.Any(linkColor => PdfColor.Distance(fillColor, linkColor) <= tolerance))
                        {
                            // An empty expected list disables the check for that kind. Recoloring
                            // happens before the length filter below, so short texts are still
                            // corrected even though they are not reported.
                            if (makeCorrectionsHyperlinks)
                            {
                                if (colorHyperlinks.Any())
                                {
                                    // The first configured color is always the replacement, even
                                    // when another listed color lies closer to the found one.
                                    var hyperlinkColor = colorHyperlinks.First();
                                    pageObject.SetFillColor(hyperlinkColor);
                                }
                            }

                            // A text page is loaded for each mismatching object and is disposed
                            // when this block ends, including on the continue below.
                            using var textPage = page.LoadTextPage();
                            string? text = textPage?.GetObjectText(pageObject);
                            // The length test uses trimmed text: with the default window of 5,
                            // "Page" (4 characters) is dropped and "Hello" is kept.
                            if (string.IsNullOrEmpty(text) || text.Trim().Length < iFontCheckWindow) continue;

                            // The recorded color is the one read before SetFillColor, so reports
                            // show the color that was found, not the corrected one.
                            colors.Add((fillColor, true, text));
                        }
                    }
                    else
                    {
                        // It's normal body text
                        if (colorText.Any() && !colorText.Any(textColor => PdfColor.Distance(fillColor, textColor) <= tolerance))
                        {
                            // Body text follows the same rules as the hyperlink branch, checked
                            // against the text color list instead.
                            if (makeCorrectionsText)
                            {
                                if (colorText.Any())
                                {
                                    var textColor = colorText.First();
                                    pageObject.SetFillColor(textColor);
                                }
                            }

                            using var textPage = page.LoadTextPage();
                            string? text = textPage?.GetObjectText(pageObject);
                            if (string.IsNullOrEmpty(text) || text.Trim().Length < iFontCheckWindow) continue;

                            colors.Add((fillColor, false, text));
                        }
                    }
                }
            }
        }

        // The list is empty when every text object matched, or when both expected color lists were
        // empty.
        return colors;
    }


    /// <summary>
    /// Runs the whole check for one document: load, per-page check, outputs, optional save,
    /// reporting, then the file swap and culture restore in finally.
    /// </summary>
    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A missing pdf parameter becomes an empty string rather than null, so the calls that
        // follow receive a string.
        var sFileName = parameters.GetParameterResolvedEx("pdf", false) ?? string.Empty; // Required
        var sIgnoreList = parameters.GetParameter("ignore_file_list");
        var sPageList = parameters.GetParameterResolved("pages", false, string.Empty);

        var bShowIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var sSaveResultToVariable = parameters.GetParameter("save_result_to_var", string.Empty); // Optional
        var sSaveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty); // Optional
        var bShowInReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false")); // Optional
        var sSaveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        var sSaveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty); // Optional
        var bReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false")); // Optional
        // Tolerance and minimum length are kept as raw strings here; length is parsed once below,
        // while tolerance is converted inside the page loop.
        var colorTolerance = parameters.GetParameterResolved("color_tolerance", false, string.Empty);
        var minTextLength = parameters.GetParameterResolved("min_text_length", false, string.Empty);
        var makeCorrectionText = _engine.BoolFromString(parameters.GetParameterResolved("rectify_text_color", false, "false"));
        var makeCorrectionHyperlink = _engine.BoolFromString(parameters.GetParameterResolved("rectify_hyperlink_color", false, "false"));
        var bIncludeDetails = _engine.BoolFromString(parameters.GetParameterResolved("include_details", false, "false")); // Optional

        // When the document is to be ignored, the action returns before loading it and produces no
        // output.
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, sFileName, sIgnoreList, bShowIgnored, _logger, true))
        {
            return;
        }

        // Set only after a successful save of the corrected copy; the finally block uses it to
        // decide whether to replace the source file.
        bool CopyDone = false;
        PdfDocument sourceDoc;
        try
        {
            sourceDoc = _context.LoadPdfFile(_compatMode, sFileName);
        }
        catch (Exception ex)
        {
            // Load failures end the action after reporting a localized message and writing a fixed
            // text to the error variable.
            _logger.LogError(ex, ex.Message);
            _engine.HandleError(action, sSaveSuccessTo, sSaveErrorTo, bReportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), sFileName);
            if (!string.IsNullOrEmpty(sSaveErrorTo)) _engine.SetVariable(sSaveErrorTo, "Could not open document");
            return;
        }

        using (sourceDoc)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Perform culture-sensitive operations using the US English culture
            Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
            try
            {
                // The error variable is cleared and success preset to "true"; later HandleError
                // calls receive these variable names.
                if (!string.IsNullOrEmpty(sSaveErrorTo)) _engine.SetVariable(sSaveErrorTo, string.Empty);
                if (!string.IsNullOrEmpty(sSaveSuccessTo)) _engine.SetVariable(sSaveSuccessTo, "true");

                // An empty or non-numeric min_text_length falls back to 5.
                var fontCheckWindow = int.TryParse(minTextLength, out var temp_iFontCheckWindow) ? temp_iFontCheckWindow : 5; // Default to 5 if parsing fails

                List<PdfColor> colorForText = new();
                List<PdfColor> colorForHyperlink = new();
                try
                {
                    // Every parameter name is scanned, so color parameters are recognised by
                    // prefix rather than exact name.
                    foreach (var param in parameters.Names)
                    {
                        if (param.StartsWith("color_for_hyperlinks"))
                        {
                            string v = parameters.GetParameterResolved(param, false, string.Empty);
                            if (!string.IsNullOrEmpty(v))
                                colorForHyperlink.Add(Common.GetPdfColor(v));
                        }
                        else if (param.StartsWith("color_for_text"))
                        {
                            string v = parameters.GetParameterResolved(param, false, string.Empty);
                            if (!string.IsNullOrEmpty(v))
                                colorForText.Add(Common.GetPdfColor(v));
                        }
                    }
                }
                catch
                {
                    // A color value that GetPdfColor cannot parse aborts the whole action; the
                    // return still runs the finally, which restores the culture, and CopyDone is
                    // still false.
                    _engine.HandleError(action, sSaveSuccessTo, sSaveErrorTo, bReportError, "", _engine.Localization.AddWrapperWithDefault("i18n_txt_color_parameter_error", "Invalid color value"));
                    return;
                }

                // Output XML
                XmlDocument doc = new XmlDocument();
                // The root element is always created, so a saved or stored result is at least an
                // empty root.
                doc.AppendChild(doc.CreateElement("root"));
                // Both lists hold 1-based page numbers as strings, each page added at most once.
                List<string> pageListError = new();
                List<string> pageListHyperlinkError = new();

                try
                {
                    var numPages = sourceDoc.GetPageCount();
                    // When the page list cannot be parsed, including when it is empty, a selection
                    // built from the page count is used instead.
                    var pageRange = PageSelection.TryParse(sPageList, numPages, out var result) ? result : new(true, numPages, null);
                    var sError = new Dictionary<int, string>();

                    for (int p = 0; p < numPages; p++)
                    {
                        // Filter undesired pages
                        if (!pageRange.IsPageSelected(p)) continue;

                        // Pages are loaded by 0-based index, while every number written to lists
                        // and XML is p + 1.
                        using var page = sourceDoc.LoadPage(p);
                        if (page is null) continue;

                        // An empty color_tolerance string is treated like a missing one (exact match);
                        // a non-numeric value throws a FormatException, which ends page processing
                        // through the catch below.
                        var tolerance = string.IsNullOrEmpty(colorTolerance) ? 0 : Convert.ToDouble(colorTolerance);
                        // Created lazily, so only pages with at least one finding get a page
                        // element.
                        XmlNode? xPage = null;

                        // Details are recorded when the XML will be saved to a file, stored in a
                        // variable, or used for per-object reporting.
                        bool CheckDetails = !string.IsNullOrEmpty(sSaveResultToFile) || !string.IsNullOrEmpty(sSaveResultToVariable);
                        CheckDetails = CheckDetails || bIncludeDetails;

                        // Any recoloring happens inside this call and changes the loaded page
                        // objects directly.
                        var colors = CheckFontColor(page, colorForText, colorForHyperlink, tolerance, fontCheckWindow, makeCorrectionText, makeCorrectionHyperlink);
                        foreach (var (fillColor, isHyperlink, text) in colors)
                        {
                            if (!isHyperlink)
                            {
                                if (!pageListError.Contains((p + 1).ToString()))
                                {
                                    pageListError.Add((p + 1).ToString());
                                }
                            }

                            if (isHyperlink)
                            {
                                if (!pageListHyperlinkError.Contains((p + 1).ToString()))
                                {
                                    pageListHyperlinkError.Add((p + 1).ToString());
                                }
                            }

                            if (CheckDetails)
                            {
                                // The page element is appended on the first finding for this page
                                // and reused for later ones.
                                xPage ??= doc.DocumentElement!.AppendChild(XmlHelper.Child(doc, "page", string.Empty, XmlHelper.Attr(doc, "number", (p + 1).ToString())));
                                // The color attribute is written as "R,G,B", for example
                                // "255,0,0", and the text is made XML-compliant before insertion.
                                xPage.AppendChild(XmlHelper.Child(doc, isHyperlink ? "hyperlink" : "text", XmlHelper.MakeStringXmlCompliant(text, " "), XmlHelper.Attr(doc, "color", $"{fillColor.R},{fillColor.G},{fillColor.B}")));
                            }
                        }

                        // Regenerating the content makes SetFillColor changes part of the page.
                        // The lists are cumulative across pages, so once any earlier page had a
                        // mismatch of a corrected kind, every later page is regenerated too.
                        if ((makeCorrectionText && pageListError.Count > 0) || (makeCorrectionHyperlink && pageListHyperlinkError.Count > 0))
                        {
                            page.GenerateContent();
                        }
                    }

                    // Go over possible errors
                    var svError = string.Empty;
                    if (sError.Count > 0)
                    {
                        foreach (var i in sError.Keys)
                        {
                            _engine.HandleError(action, sSaveSuccessTo, null, bReportError, sFileName, $"Page {i}: {sError[i]}");
                            svError += $"Page {i}: {sError[i]}" + ";";
                        }
                    }
                    if (!string.IsNullOrEmpty(sSaveErrorTo))
                        _engine.SetVariable(sSaveErrorTo, svError);

                }
                catch (Exception ex)
                {
                    // Any exception inside the page loop, such as a FormatException from the
                    // tolerance, stops the remaining pages, but the outputs below are still
                    // written from what was gathered.
                    _engine.HandleError(action, sSaveSuccessTo, sSaveErrorTo, bReportError, string.Empty, "Error processing: " + sFileName, ex);
                }

                if (!string.IsNullOrEmpty(sSaveResultToFile))
                {
                    try
                    {
                        // A failed save is reported without aborting, so the variable output and
                        // reporting still run.
                        doc.Save(sSaveResultToFile);
                    }
                    catch (Exception ex)
                    {
                        _engine.HandleError(action, sSaveSuccessTo, sSaveErrorTo, bReportError, string.Empty, "Error saving text to : " + sSaveResultToFile, ex);
                    }
                }

                if (!string.IsNullOrEmpty(sSaveResultToVariable))
                {
                    // The whole XML text is stored through the engine's indirection-aware setter.
                    _engine.SetVariableWithIndirection(sSaveResultToVariable, doc.OuterXml);
                }

                // Corrections reach disk whenever a mismatch of a corrected kind was found.
                if ((makeCorrectionText && pageListError.Any()) || (makeCorrectionHyperlink && pageListHyperlinkError.Any()))
                {
                    // The corrected document goes to a sibling file with the extension changed,
                    // for example report.pdf to report.~pdf; NoIncremental writes a complete file
                    // rather than appended updates.
                    CopyDone = sourceDoc.Save(Path.ChangeExtension(sFileName, ".~pdf"), PdfSaveFlags.NoIncremental);
                    if (!CopyDone)
                        _engine.HandleError(action, sSaveSuccessTo, sSaveErrorTo, bReportError, string.Empty, "Could not save document");
                }

                // With details enabled, findings are reported one per text object and the method
                // returns early, skipping the page summary.
                if (bIncludeDetails)
                {
                    // With include_details, each text or hyperlink element becomes its own
                    // finding, and the return below still lets the finally perform the file swap.
                    foreach (XmlNode page in doc.SelectNodes("//page"))
                    {
                        foreach (XmlNode color in page.SelectNodes("text"))
                        {
                            // Text findings include the file name only when the activity has more
                            // than three report columns; hyperlink findings always include it.
                            if (action.Activity.ReportColumns.Count() > 3)
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false, false, false,
                                    sFileName, page.Attributes["number"].Value, color.Attributes["color"].Value, color.InnerText);
                            else
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false, false, false,
                                    page.Attributes["number"].Value, color.Attributes["color"].Value, color.InnerText);
                        }
                        foreach (XmlNode color in page.SelectNodes("hyperlink"))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_color_hyperlink_error", "Pages with incorrect hyperlink font colors"), false, false, false,
                                sFileName, page.Attributes["number"].Value, color.Attributes["color"].Value, color.InnerText);
                        }

                    }

                    return;
                }

                // Without details, each list is turned into one summary string per kind.
                if (bShowInReport)
                {

                    if (pageListError.Count > 0)
                    {
                        string sPages = string.Empty;
                        // Entries equal to "-1" are treated as range joins. If the list holds 1,
                        // -1, 4, 7, the loop builds "1, -4, 7, ", trimming gives "1, -4, 7" and
                        // the replacement gives "1-4, 7".
                        pageListError = Common.OptimizeSummary(pageListError, _logger);
                        foreach (string x in pageListError)
                        {
                            sPages += (x.Equals("-1") ? ((sPages.EndsWith("-")) ? "" : "-") : x + ", ");
                        }

                        if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                        sPages = sPages.Replace(",-", "-");
                        sPages = sPages.Replace(", -", "-");
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false, false, false,
                        sFileName,
                        sPages);
                    }

                    // Hyperlink pages go through the same range formatting as text pages.
                    if (pageListHyperlinkError.Count > 0)
                    {
                        string sPages = string.Empty;
                        pageListHyperlinkError = Common.OptimizeSummary(pageListHyperlinkError, _logger);
                        foreach (string x in pageListHyperlinkError)
                        {
                            sPages += (x.Equals("-1") ? ((sPages.EndsWith("-")) ? "" : "-") : x + ", ");
                        }

                        if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                        sPages = sPages.Replace(",-", "-");
                        sPages = sPages.Replace(", -", "-");
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_font_color_hyperlink_error", "Pages with incorrect hyperlink font colors"), false, false, false,
                        sFileName,
                        sPages);
                    }
                }
            }
            finally
            {
                // CopyDone is true only after the corrected copy was saved, so the source file is
                // replaced only in that case.
                if (CopyDone)
                {
                    // The document is disposed before its file is deleted and replaced.
                    sourceDoc.Dispose();
                    if (File.Exists(sFileName)) File.Delete(sFileName);
                    // The side file written above takes the source file's name.
                    File.Move(Path.ChangeExtension(sFileName, ".~pdf"), sFileName);
                }

                // Restored on every path out of the try, including early returns and the
                // color-parameter failure.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
