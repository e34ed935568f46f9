/*
 * Scans the selected pages of a PDF for annotations or page objects that reach into margin strips
 * given in millimetres, and records which sides of which pages are affected. Execute reads its
 * parameters, skips ignored documents and opens the file through the context. It then switches the
 * thread to US-English culture and turns each margin into page units. For every selected page it
 * builds four edge rectangles from the page box and tests annotations and objects against each
 * one. Hits collect in an XML tree that can be saved to a file, stored in a variable and condensed
 * into one report finding.
 */
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.PdfiumLib;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindPagesWithIncorrectMarginsAction(
    IWorkflowEngine engine,
    Backbones.IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindPagesWithIncorrectMarginsAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Names of the parameters Execute reads. The margin_* values are millimetres parsed as
    /// doubles, and ignore_images narrows the object test to text objects.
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
        "margin_top",
        "margin_left",
        "margin_right",
        "margin_bottom",
        "ignore_images"
    };

    public virtual string Id => ActionIds.FindPagesWithIncorrectMargins.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Pages";
    public string Name => "Find pages with incorrect margins";
    
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A missing pdf parameter becomes an empty string, so the ignore check and the loader
        // never receive null.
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
        var marginTop = parameters.GetParameterResolved("margin_top");
        var marginLeft = parameters.GetParameterResolved("margin_left");
        var marginRight = parameters.GetParameterResolved("margin_right");
        var marginBottom = parameters.GetParameterResolved("margin_bottom");
        var ignoreImages = _engine.BoolFromString(parameters.GetParameterResolved("ignore_images", "false"));
        // An ignored document returns at once, without touching the success or error variables.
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
            // On a load failure, the error variable is also set to a fixed message, in addition to
            // whatever HandleError records.
            _engine.HandleError(action, successVar, errorVar, bErrorReport, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
            if (!string.IsNullOrEmpty(errorVar))
            {
                _engine.SetVariable(errorVar, "Could not open document");
            }
            return; 
        }

        // Disposes the document on every path below, including early exceptions caught further
        // down.
        using (pdfDocument)
        {
            var currCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Double.TryParse without a culture argument uses the current culture, so forcing US
            // English makes "2.5" parse as two and a half on any machine.
            System.Threading.Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
            try
            {     
                // An empty or unparsable margin becomes 0, which gives that side a strip of zero
                // width.
                var iMarginLeft = !string.IsNullOrEmpty(marginLeft) && Double.TryParse(marginLeft, out double converted) ? PdfiumLib.Native.MmToUnits(converted) : 0;
                var iMarginRight = !string.IsNullOrEmpty(marginRight) && Double.TryParse(marginRight, out converted) ? PdfiumLib.Native.MmToUnits(converted) : 0;
                var iMarginTop = !string.IsNullOrEmpty(marginTop) && Double.TryParse(marginTop, out converted) ? PdfiumLib.Native.MmToUnits(converted) : 0;
                var iMarginBottom = !string.IsNullOrEmpty(marginBottom) && Double.TryParse(marginBottom, out converted) ? PdfiumLib.Native.MmToUnits(converted) : 0;
                // Success is marked before any page is scanned; failures during the scan are still
                // passed to HandleError together with this variable.
                if (!string.IsNullOrEmpty(successVar))
                {
                    _engine.SetVariable(successVar, "true");
                }
                var pageCount = pdfDocument.GetPageCount();
                // An unparsable pages value does not stop the action; it falls back to the
                // selection built from the page count.
                var selectedPages = PageSelection.TryParse(sPages, pageCount, out var selectedPagesSelection)
                    ? selectedPagesSelection
                    : new PageSelection(true, pageCount);

                var resultXml = new XmlDocument();
                resultXml.AppendChild(resultXml.CreateElement("root"));
                // pageIndex is zero-based, and the number written to the XML is pageIndex + 1.
                for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
                {
                    if (selectedPages.IsPageSelected(pageIndex))
                    {
                        using var page = pdfDocument.LoadPage(pageIndex);
                        // Without a bounding box, the page is taken as a rectangle from the origin
                        // to its width and height.
                        var pageBox =  page.GetBoundingBox() ?? new () { left = 0, bottom = 0, right = page.GetWidth(), top = page.GetHeight() };
                        // Each strip runs along one full edge of the box. For example, with a box
                        // of 0..600 by 0..800 and a left margin of 50 units, the left strip covers
                        // x 0..50 over the full height.
                        var leftSection = new PdfiumLib.Native.FS_RECTF
                        {
                            left = pageBox.left, 
                            bottom = pageBox.bottom, 
                            right = pageBox.left + (float)iMarginLeft,
                            top = pageBox.top
                        };
                        var bottomSection = new PdfiumLib.Native.FS_RECTF
                        {
                            left = pageBox.left, 
                            bottom = pageBox.bottom,
                            right = pageBox.right, 
                            top = pageBox.bottom + (float)iMarginBottom,
                        };
                        // The right strip is measured inward from the right edge, so a right
                        // margin of 40 on a box ending at 600 covers x 560..600.
                        var rightSection = new PdfiumLib.Native.FS_RECTF
                        {
                            left = pageBox.right - (float)iMarginRight, 
                            bottom = pageBox.bottom,
                            right = pageBox.right, 
                            top = pageBox.top,
                        };
                        var topSection = new PdfiumLib.Native.FS_RECTF
                        {
                            left = pageBox.left, 
                            bottom = pageBox.top - (float)iMarginTop, 
                            right = pageBox.right, 
                            top = pageBox.top,
                        };
                        // Created lazily, so pages with no intrusion add no element to the XML.
                        XmlNode pageNode = null;
                        // This order fixes the order of side attributes on a page element. The
                        // report below uses its own order: left, top, right, bottom.
                        foreach (var (sideName, rect) in new []
                                 {
                                     ("margin_left", leftSection), 
                                     ("margin_bottom", bottomSection), 
                                     ("margin_right", rightSection), 
                                     ("margin_top", topSection)})
                        {
                            // Annotations are tested first, and Any stops at the first hit, so
                            // page objects are only enumerated when no annotation intersects the
                            // strip. An annotation whose rectangle cannot be read counts as no
                            // hit.
                            if (page.EnumerateAnnotations().Any(annotation =>
                                {
                                    using (annotation)
                                    {
                                        return annotation.GetRect(out var annotationRect) &&
                                            annotationRect.IntersectsWith(rect);
                                    }
                                }) 
                                || page.EnumerateObjects().Any(pageObject =>
                                {
                                    using (pageObject)
                                    {
                                        // With ignore_images set, every non-text object type is
                                        // excluded, not only images. Objects without bounds never
                                        // count.
                                        return (!ignoreImages || pageObject.GetPageObjectType() == PdfPageObjectType.Text)
                                            && pageObject.GetBounds() is {} objRect && objRect.IntersectsWith(rect);
                                    }
                                }))
                            {
                                // Each side is visited once per page, so each side attribute is
                                // appended at most once. Its value is always "false".
                                pageNode ??= resultXml.DocumentElement.AppendChild(
                                        XmlHelper.Child(resultXml, "page", string.Empty, 
                                            XmlHelper.Attr(resultXml, "number", $"{pageIndex + 1}")));
                                pageNode.Attributes.Append(XmlHelper.Attr(resultXml, sideName, "false"));
                            }
                        }
                    }
                }

                // A failed save is reported but does not stop the variable output or the report
                // below.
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
                    // outputVar comes from GetParameter rather than GetParameterResolved and is
                    // passed as written to the indirection-aware setter.
                    _engine.SetVariableWithIndirection(outputVar, resultXml.OuterXml);
                }
                // Builds one summary from consecutive page elements, in document order, that share
                // the same side list. Each time the list changes, the pages gathered so far are
                // written out as one segment, such as "1-3 (left); 5 (left, top); ".
                if (bReportResults)
                {
                    List<string> lastSides = null;
                    var lastPages = new List<string>();
                    var summary = string.Empty;
                    // Every page element carries at least one margin attribute, so this selects
                    // all of them in document order.
                    foreach (XmlNode pageNode in resultXml.SelectNodes("//page[@margin_top or @margin_left or @margin_right or @margin_bottom]"))
                    {
                        var currSides = new List<string>();
                        // Sides are listed in a fixed order, so the list comparison below does not
                        // depend on the detection order.
                        if (pageNode.Attributes["margin_left"] != null)
                            currSides.Add(_engine.Localization.GetWithDefault("i18n_txt_margin_left","left"));
                        if (pageNode.Attributes["margin_top"] != null)
                            currSides.Add(_engine.Localization.GetWithDefault("i18n_txt_margin_ltop","top"));
                        if (pageNode.Attributes["margin_right"] != null)
                            currSides.Add(_engine.Localization.GetWithDefault("i18n_txt_margin_right","right"));
                        if (pageNode.Attributes["margin_bottom"] != null)
                            currSides.Add(_engine.Localization.GetWithDefault("i18n_txt_margin_bottom","bottom"));
                        // On the first page lastSides is null, so nothing is flushed until a
                        // second, different side list appears.
                        if (lastSides != null && !currSides.SequenceEqual(lastSides))
                        {
                            var txtPageList = string.Empty;
                            lastPages = Common.OptimizeSummary(lastPages, _logger);
                            foreach (var p in lastPages)
                            {
                                // A "-1" entry from OptimizeSummary becomes a single dash, and
                                // repeated "-1" entries add nothing more. For example,
                                // ["1","-1","3"] gives "1, -3, ", which the trimming and
                                // replacements below turn into "1-3".
                                txtPageList += p.Equals("-1") && !txtPageList.EndsWith("-") ? "-" : p.Equals("-1") && txtPageList.EndsWith("-") ? "" : $"{p}, ";
                            }
                            if (txtPageList.EndsWith(", "))
                                txtPageList = txtPageList.Remove(txtPageList.Length - 2);
                            txtPageList = txtPageList.Replace(",-", "-");
                            txtPageList = txtPageList.Replace(", -", "-");
                            summary += $"{txtPageList} ({string.Join(", ", lastSides)}); ";
                            lastPages.Clear();
                        }

                        lastSides = currSides;
                        lastPages.Add(pageNode.Attributes["number"].Value);
                    }
                    // Flushes the final group left open by the loop, using the same formatting as
                    // inside it.
                    var txtLastPageList = "";
                    lastPages = Common.OptimizeSummary(lastPages, _logger);
                    foreach (var p in lastPages)
                    {
                        txtLastPageList += p.Equals("-1") && !txtLastPageList.EndsWith("-") ? "-" : p.Equals("-1") && txtLastPageList.EndsWith("-") ? "" : $"{p}, ";
                    }
                    if (txtLastPageList.EndsWith(", "))
                        txtLastPageList = txtLastPageList.Remove(txtLastPageList.Length - 2);
                    txtLastPageList = txtLastPageList.Replace(",-", "-");
                    txtLastPageList = txtLastPageList.Replace(", -", "-");
                    // lastSides stays null when no page had an intrusion, so no segment is added
                    // and the summary remains empty.
                    if (lastSides != null)
                        summary += $"{txtLastPageList} ({string.Join(", ", lastSides)})";
                    // A report finding is added only when at least one segment was produced.
                    if (!string.IsNullOrEmpty(summary.Trim()))
                    {                    
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_margin_error", "Incorrect Page Margins"), false, false,  false, pdf, summary);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during margin parsing, page scanning or reporting ends up here;
                // outputs not yet written are skipped.
                _engine.HandleError(action, successVar, errorVar, bErrorReport, string.Empty, $"Error processing: {pdf}", ex);
            }
            finally
            {
                // Restores the caller's culture on both success and failure.
                System.Threading.Thread.CurrentThread.CurrentCulture = currCulture;
            }
        }
    }
}
