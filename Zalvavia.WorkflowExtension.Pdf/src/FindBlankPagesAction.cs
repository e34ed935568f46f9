/*
 * Finds which selected pages of a PDF are blank, meaning that no annotation and no page object
 * overlaps the page area once the given margins are trimmed off. Execute reads the parameters,
 * skips ignored documents, and loads the PDF through the context, setting the error variable if
 * loading fails. With the thread culture temporarily switched to US English, it converts the
 * margins from millimetres and checks each selected page. Each blank page is recorded as a page
 * element with is_blank="true" under a root element. That XML goes to a file and/or a variable,
 * and the report gets a condensed page-range summary. Errors during processing go to HandleError,
 * and the original culture is restored in finally.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;


namespace Zalvavia.Workflow.Extension.Pdf;

public class FindBlankPagesAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindBlankPagesAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// The margin_* values are millimetres, converted by MmToUnits before they trim the page
    /// rectangle.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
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
        "margin_top",
        "margin_left",
        "margin_right",
        "margin_bottom"
    };

    public virtual string Id => ActionIds.FindBlankPages.ToString()!;
    public virtual string Category => "PDFIUM";
    public string Subject => "Pages";
    public string Name => "Find blank pages";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string pdfFile = parameters.GetParameterResolvedEx("pdf")?? string.Empty;
        string ignoreFileList = parameters.GetParameter("ignore_file_list");
        string pageSelection = parameters.GetParameterResolved("pages", defaultValue: string.Empty);
        bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        string saveResultToVar = parameters.GetParameter("save_result_to_var", string.Empty);
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", defaultValue: string.Empty);
        bool showInReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty);
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty);
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));

        string marginTopStr = parameters.GetParameterResolved("margin_top", defaultValue: string.Empty);
        string marginLeftStr = parameters.GetParameterResolved("margin_left", defaultValue: string.Empty);
        string marginRightStr = parameters.GetParameterResolved("margin_right", defaultValue: string.Empty);
        string marginBottomStr = parameters.GetParameterResolved("margin_bottom", defaultValue: string.Empty);

        // When the document is ignored, the action returns before the success variable is set.
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            return;

        PdfDocument loadedFile;
        try
        {
            loadedFile = _context.LoadPdfFile(_compatMode, pdfFile);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
            // After HandleError, the error variable, if one is named, is set to a fixed message.
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "Could not open document");
            }
            return;
        }


        using (PdfDocument pdfDocument = loadedFile)
        {
            // Switching the thread culture lets the culture-less double.TryParse calls below read
            // "." as the decimal separator; finally restores the old culture even when an
            // exception is thrown.
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
            try
            {
                // Empty or unparsable margins count as 0; parsed values are converted from
                // millimetres to page units.
                double marginLeft = !string.IsNullOrEmpty(marginLeftStr) && double.TryParse(marginLeftStr, out double marginLeftVal) ? PdfiumLib.Native.MmToUnits(marginLeftVal) : 0;
                double marginRight = !string.IsNullOrEmpty(marginRightStr) && double.TryParse(marginRightStr, out double marginRightVal) ? PdfiumLib.Native.MmToUnits(marginRightVal) : 0;
                double marginTop = !string.IsNullOrEmpty(marginTopStr) && double.TryParse(marginTopStr, out double marginTopVal) ? PdfiumLib.Native.MmToUnits(marginTopVal) : 0;
                double marginBottom = !string.IsNullOrEmpty(marginBottomStr) && double.TryParse(marginBottomStr, out double marginBottomVal) ? PdfiumLib.Native.MmToUnits(marginBottomVal) : 0;

                // Success is recorded before any page is checked; later failures go through
                // HandleError, which also receives saveSuccessTo.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }

                int numPages = pdfDocument.GetPageCount();
                PageSelection pagesToProcess = PageSelection.TryParse(pageSelection, numPages, out var selection) ? selection : new PageSelection(true, numPages, null);

                XmlDocument xmlDoc = new();
                xmlDoc.AppendChild(xmlDoc.CreateElement("root"));

                for (int i = 0; i < numPages; i++)
                {
                    if (pagesToProcess.IsPageSelected(i))
                    {
                        using (PdfPage page = pdfDocument.LoadPage(i))
                        {
                            // Without a bounding box, the full page from the origin is used.
                            // Margins shrink the rectangle inward, e.g. a 600×800 page with
                            // 10-unit margins becomes 10,10 to 590,790.
                            FS_RECTF pageRect = page.GetBoundingBox() ?? new FS_RECTF() { left = 0, bottom = 0, right = page.GetWidth(), top = page.GetHeight() };
                            pageRect.left += (float)marginLeft;
                            pageRect.bottom += (float)marginBottom;
                            pageRect.right -= (float)marginRight;
                            pageRect.top -= (float)marginTop;

                            // Any stops at the first overlapping annotation, and continue then
                            // skips the append, so non-blank pages leave no element. Each
                            // annotation is disposed inside the lambda.
                            if (page.EnumerateAnnotations().Any(annotation =>
                            {
                                using (annotation)
                                {
                                    return annotation.GetRect(out FS_RECTF rect) && rect.IntersectsWith(pageRect);
                                }
                            }))
                            {
                                continue;
                            }

                            if (page.EnumerateObjects().Any(pageObject =>
                            {
                                using (pageObject)
                                {
                                    // A page object without bounds (null) never counts as content.
                                    return pageObject.GetBounds()?.IntersectsWith(pageRect) == true;
                                }
                            }))
                            {
                                continue;
                            }

                            // Only blank pages reach this point; each gets a 1-based number and
                            // is_blank="true" on the node that was appended.
                            xmlDoc.DocumentElement.AppendChild(xmlDoc.Child("page", string.Empty, xmlDoc.Attr("number", (i + 1).ToString()))).Attributes.Append(xmlDoc.Attr("is_blank", "true"));                                                            
                        }
                    }
                }

                // A failed save is reported, but the variable and report outputs still run.
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    try
                    {
                        xmlDoc.Save(saveResultToFile);
                    }
                    catch (Exception ex)
                    {
                        _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error saving text to : " + saveResultToFile, ex);
                    }                                       
                }
                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    _engine.SetVariableWithIndirection(saveResultToVar, xmlDoc.OuterXml);                    
                }
                if (showInReport)
                {
                    List<string> valueToShow = [];
                    // Collects the 1-based numbers of the blank pages as strings.
                    foreach (XmlNode n in xmlDoc.SelectNodes("//page[@is_blank='true']"))
                    {
                        valueToShow.Add(n.Attributes["number"].Value);
                    }
                    if (valueToShow.Count > 0)
                    {
                        string summary = "";
                        // Entries of "-1" in the optimized list mark ranges. If OptimizeSummary
                        // returned ["1","-1","4","7"], the loop builds "1, -4, 7, ", the trim
                        // gives "1, -4, 7", and the replace gives "1-4, 7".
                        valueToShow = Common.OptimizeSummary(valueToShow, _logger);
                        foreach (string s in valueToShow)
                        {
                            // A "-1" adds a single "-" unless the summary already ends with one;
                            // other entries add "s, ".
                            summary += s.Equals("-1") ? !summary.EndsWith("-") ? "-" : string.Empty : s + ", ";
                        }
                        if (summary.EndsWith(", "))
                        {
                            summary = summary.Remove(summary.Length - 2);
                        }
                        summary = summary.Replace(",-", "-");
                        summary = summary.Replace(", -", "-");
                        // A finding is added only when at least one page is blank, and it carries
                        // the file name and the summary.
                        _engine.Reporting.AddFinding(action, null, null, "Blank Pages", false, false, false, [pdfFile, summary]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Output happens only after the loop, so a failure partway through writes no
                // partial file or variable.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error processing: {pdfFile}", ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }
    }
}
