/*
 * Classifies PDF page sizes as A4 or Letter within a percentage tolerance and records pages that
 * fit neither, or that break the one-format rule. Execute reads the parameters, lets the context
 * skip ignored documents and opens the file. It then switches the thread culture to US English
 * while parsing sizes and formatting numbers, and restores it afterwards. With page_number "*"
 * every page is measured, and offending pages become <page> elements of an XmlDocument that feeds
 * the result variable, an optional file and a summarized finding. Any other page_number measures
 * one page and stores "A4", "Letter" or "Invalid".
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class CheckPageDimensionsAction : PdfiumAction, IWorkflowExtensionAction
    {
        public System.Collections.Generic.IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "save_result_to_var", "save_result_to_file", "show_ignored", "page_number", "save_success_to", "save_error_to", "report_error", "use_scaled_size", "tolerance", "allow_mix", "width_a4", "width_letter", "height_a4", "height_letter" };
        public CheckPageDimensionsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckPageDimensionsAction> logger) : base(engine, backboneManager, context, logger) { }
        public virtual string Id => ActionIds.CheckPageDimensions.ToString();

        public virtual string Category => "PDFIUM";
        public string Subject => "Pages";
        public string Name => "Check Page Size";
        public string LicenseKey => "PDF";

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string pdf = parameters.GetParameterResolvedEx("pdf");
            string ignoreList = parameters.GetParameter("ignore_file_list");
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            // save_result_to_var falls back to the value of save_result_to, and then to empty.
            string saveResultToVar = parameters.GetParameterResolved("save_result_to_var", false, parameters.GetParameterResolved("save_result_to", false, string.Empty)).Trim();
            string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();
            string pageNumber = parameters.GetParameterResolved("page_number", false, string.Empty).Trim();
            bool useScaledSize = _engine.BoolFromString(parameters.GetParameter("use_scaled_size", "false"));
            string toleranceText = parameters.GetParameterResolved("tolerance", false, string.Empty).Trim();
            string widthA4 = parameters.GetParameterResolved("width_a4", false, string.Empty).Trim();
            string heightA4 = parameters.GetParameterResolved("height_a4", false, string.Empty).Trim();
            string widthLetter = parameters.GetParameterResolved("width_letter", false, string.Empty).Trim();
            string heightLetter = parameters.GetParameterResolved("height_letter", false, string.Empty).Trim();
            bool allowMix = _engine.BoolFromString(parameters.GetParameterResolved("allow_mix", false, "false"));
            string saveSuccessTo = parameters.GetParameter("save_success_to", string.Empty)?.Trim();
            bool reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
            bool hideFindings = _engine.BoolFromString(parameters.GetParameter("hide_findings", "false"));
            string saveErrorTo = parameters.GetParameter("save_error_to", string.Empty);
            // The success variable starts as "false", so an ignored or unopenable document never
            // reports success; it becomes "true" only after the document is open.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable<string>(saveSuccessTo, "false");
            }
            // check it
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreList, showIgnored, _logger, true))
                return;
            PdfDocument document;
            // open pdf
            try
            {
                document = _context.LoadPdfFile(_compatMode, pdf);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // Unless Common.PdfFileNotFound matches the exception, the load failure goes
                // through HandleError. save_error_to gets a fixed message in both cases.
                if (!Common.PdfFileNotFound(ex, pdf))
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf, null);
                }
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    _engine.SetVariable<string>(saveErrorTo, "Could not open document");
                }
                return;
            }
            try
            {
                // US English culture makes decimal.TryParse of the size parameters and the
                // float-to-text conversions below use "." as the decimal separator whatever the
                // machine's locale. The inner finally puts the original culture back even if
                // measuring throws.
                CultureInfo inCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
                try
                {
                    // what page
                    int pageno;
                    // A page_number that is not an integer, including empty, selects 0, which Skip
                    // below treats as the first page.
                    pageno = int.TryParse(pageNumber, out pageno) ? pageno : 0;

                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine.SetVariable<string>(saveSuccessTo, "true");
                    }

                    // "*" selects the all-pages mode; -1 only marks that mode here.
                    if (pageNumber.Equals("*"))
                    {
                        pageno = -1;
                    }
                    // page sizes
                    decimal dTemp;
                    // The defaults are the standard A4 (210 x 297 mm) and US Letter (215.9 x 279.4
                    // mm) sizes in millimetres. An empty or unparsable override keeps the default.
                    decimal height_A4 = !string.IsNullOrEmpty(heightA4) && decimal.TryParse(heightA4, out dTemp) ? dTemp : new decimal(297);
                    decimal width_A4 = !string.IsNullOrEmpty(widthA4) && decimal.TryParse(widthA4, out dTemp) ? dTemp : new decimal(210);
                    decimal height_Letter = !string.IsNullOrEmpty(heightLetter) && decimal.TryParse(heightLetter, out dTemp) ? dTemp : new decimal(279.4);
                    decimal width_Letter = !string.IsNullOrEmpty(widthLetter) && decimal.TryParse(widthLetter, out dTemp) ? dTemp : new decimal(215.9);
                    // tolerance is a percentage with a default of 1. Each bound below is the
                    // nominal size plus or minus that percentage. With the defaults, A4 spans
                    // 207.9 to 212.1 wide and 294.03 to 299.97 high, and Letter spans 213.741 to
                    // 218.059 wide and 276.606 to 282.194 high.
                    decimal tolerance = decimal.TryParse(toleranceText, out dTemp) ? dTemp : decimal.One;
                    decimal a4TotalThresholdSubtract = height_A4 - (height_A4 * tolerance / 100);
                    decimal a4TotalThresholdAdd = height_A4 + (height_A4 * tolerance / 100);
                    decimal a4WidthThresholdSubtract = width_A4 - (width_A4 * tolerance / 100);
                    decimal a4WidthThresholdAdd = width_A4 + (width_A4 * tolerance / 100);
                    decimal letterHeightTolMove = height_Letter * tolerance / 100;
                    decimal letterWidthTolMove = width_Letter * tolerance / 100;
                    decimal letterTotalThresholdSubtract = height_Letter - letterHeightTolMove;
                    decimal letterTotalThresholdAdd = height_Letter + letterHeightTolMove;
                    decimal letterWidthThresholdSubtract = width_Letter - letterWidthTolMove;
                    decimal letterWidthThresholdAdd = width_Letter + letterWidthTolMove;
                    // Pages that fail the check become <page> children of this root. In the
                    // all-pages branch, whether any such child exists decides success.
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.AppendChild(Workflow.Common.XmlHelper.Child(xdoc, "root"));

                    if (pageNumber.Equals("*"))
                    {
                        // errorPages holds the format of the first page that matched one; "A4"
                        // wins when a page matches both. Later pages are compared against it to
                        // detect a mix of formats.
                        string errorPages = "";
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                        {
                            _engine.SetVariable<string>(saveSuccessTo, "true");
                        }
                        int count = 0;
                        // count is the 1-based page number used in the XML and in the finding.
                        foreach (PdfDictionary p in document.EnumeratePageDictionaries())
                        {
                            count++;
                            // all pages
                            try
                            {
                                float pageWidth = _pdfium.GetPageWidth(p);
                                // The float is formatted with two decimals before conversion, so
                                // sizes are rounded to 0.01 pt, and Math.Abs turns negative
                                // dimensions positive.
                                decimal actualPageWidth = Math.Abs(Convert.ToDecimal(pageWidth.ToString("F")));
                                float pageHeight = _pdfium.GetPageHeight(p);
                                decimal actualPageHeight = Math.Abs(Convert.ToDecimal(pageHeight.ToString("F")));
                                // Converts PDF points to millimetres at 72 points and 25.4 mm per
                                // inch. For example, 595 x 842 pt gives about 209.90 x 297.04 mm.
                                decimal actualPageWidthPts = 25.4m * actualPageWidth / 72;
                                decimal actualPageHeightPts = 25.4m * actualPageHeight / 72;

                                // With use_scaled_size the values are replaced by the
                                // GetPageScaledWidth and GetPageScaledHeight results, converted
                                // the same way.
                                if (useScaledSize)
                                {
                                    pageWidth = _pdfium.GetPageScaledWidth(p);
                                    actualPageWidth = Math.Abs(Convert.ToDecimal(pageWidth.ToString("F")));
                                    pageHeight = _pdfium.GetPageScaledHeight(p);
                                    actualPageHeight = Math.Abs(Convert.ToDecimal(pageHeight.ToString("F")));
                                    actualPageWidthPts = 25.4m * actualPageWidth / 72;
                                    actualPageHeightPts = 25.4m * actualPageHeight / 72;
                                }
                                // is a4
                                bool a4 = true;
                                // A page counts as A4 if it fits the portrait bounds. Only if that
                                // fails is it tried rotated, with its width against the height
                                // bounds and its height against the width bounds. A landscape
                                // 297.04 x 209.90 mm page fails the first test but passes the
                                // second, so it stays A4.
                                if ((actualPageWidthPts > a4WidthThresholdAdd || actualPageHeightPts > a4TotalThresholdAdd) || actualPageWidthPts < a4WidthThresholdSubtract || actualPageHeightPts < a4TotalThresholdSubtract)
                                {
                                    if ((actualPageWidthPts > a4TotalThresholdAdd || actualPageHeightPts > a4WidthThresholdAdd) || (actualPageWidthPts < a4TotalThresholdSubtract || actualPageHeightPts < a4WidthThresholdSubtract))
                                    {
                                        a4 = false;
                                    }
                                }
                                // is letter
                                bool letter = true;
                                // The same portrait-then-rotated test for Letter. With the default
                                // sizes and a 1% tolerance the A4 and Letter ranges do not
                                // overlap, so a page cannot match both; a larger tolerance can
                                // make them overlap.
                                if ((actualPageWidthPts > letterWidthThresholdAdd || actualPageHeightPts > letterTotalThresholdAdd) || actualPageWidthPts < letterWidthThresholdSubtract || actualPageHeightPts < letterTotalThresholdSubtract)
                                {
                                    if ((actualPageWidthPts > letterTotalThresholdAdd || actualPageHeightPts > letterWidthThresholdAdd) || (actualPageWidthPts < letterTotalThresholdSubtract || actualPageHeightPts < letterWidthThresholdSubtract))
                                    {
                                        letter = false;
                                    }
                                }
                                if (a4 && string.IsNullOrEmpty(errorPages))
                                {
                                    errorPages = "A4";
                                }
                                if (letter && string.IsNullOrEmpty(errorPages))
                                {
                                    errorPages = "Letter";
                                }
                                // A page that fits neither format is recorded with its millimetre
                                // size and no note.
                                if (!a4 && !letter)
                                {
                                    XmlNode n = xdoc.DocumentElement.AppendChild(Workflow.Common.XmlHelper.Child(xdoc, "page", "", Workflow.Common.XmlHelper.Attr(xdoc, "page", count.ToString())));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "width", actualPageWidthPts.ToString()));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "height", actualPageHeightPts.ToString()));
                                    continue;
                                }
                                // With allow_mix false, a Letter-only page in a document whose
                                // first recognized page was A4 is recorded with a note, and the
                                // next test handles the mirror case. For pages A4, Letter, A4,
                                // only page 2 is recorded.
                                if (!(errorPages.Equals("Letter")) && !a4 && !allowMix)
                                {
                                    XmlNode n = xdoc.DocumentElement.AppendChild(Workflow.Common.XmlHelper.Child(xdoc, "page", "", Workflow.Common.XmlHelper.Attr(xdoc, "page", count.ToString())));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "width", actualPageWidthPts.ToString()));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "height", actualPageHeightPts.ToString()));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "Note", "A4 to Letter?"));
                                    continue;
                                }
                                if (!errorPages.Equals("A4") && !letter && !allowMix)
                                {
                                    XmlNode n = xdoc.DocumentElement.AppendChild(Workflow.Common.XmlHelper.Child(xdoc, "page", "", Workflow.Common.XmlHelper.Attr(xdoc, "page", count.ToString())));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "width", actualPageWidthPts.ToString()));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "height", actualPageHeightPts.ToString()));
                                    n.Attributes.Append(Workflow.Common.XmlHelper.Attr(xdoc, "Note", "Letter to A4?"));
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure measuring one page goes to HandleError, and the loop
                                // continues with the next page.
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error getting page size for page {count}", ex);
                            }
                        }
                        // Any recorded page makes the check fail. Success becomes false, and the
                        // XML is written to the variable and to the file when those are set.
                        if (xdoc.SelectNodes("//page").Count > 0)
                        {
                            if (!string.IsNullOrEmpty(saveSuccessTo))
                            {
                                _engine.SetVariable<string>(saveSuccessTo, "false");
                            }

                            if (!string.IsNullOrEmpty(saveResultToVar))
                            {
                                // Stores the whole XML text, root element included.
                                _engine.SetVariableWithIndirection<string>(saveResultToVar, xdoc.OuterXml);
                            }

                            if (!string.IsNullOrEmpty(saveResultToFile))
                            {
                                try
                                {
                                    // A save failure goes to HandleError, and the finding below is
                                    // still added.
                                    xdoc.Save(saveResultToFile);
                                }
                                catch (Exception ex)
                                {
                                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error saving result to file {saveResultToFile}", ex);
                                }
                            }

                            if (!hideFindings)
                            {
                                // Add a finding
                                var summaryData = new List<string>();

                                // Collects the page attribute of each recorded page, in document
                                // order.
                                foreach (XmlNode p in xdoc.SelectNodes("//page"))
                                {
                                    summaryData.Add(p.Attributes["page"].Value);
                                }
                                if (summaryData.Count > 0)
                                {
                                    // Summarize pages
                                    string summary = "";

                                    summaryData = Common.OptimizeSummary(summaryData, _logger);

                                    summary = "";
                                    // An entry equal to "-1" becomes a single hyphen joining its
                                    // neighbours, and every other entry is followed by ", ". For a
                                    // list such as 1, -1, 4, 7 the loop builds "1, -4, 7, ", the
                                    // trim gives "1, -4, 7", and the replacements yield "1-4, 7".
                                    foreach (string pp in summaryData)
                                    {
                                        summary += pp.Equals("-1") ? (summary.EndsWith("-") ? "" : "-") : pp + ", ";
                                    }
                                    if (summary.EndsWith(", "))
                                    {
                                        summary = summary.Remove(summary.Length - 2);
                                    }
                                    summary = summary.Replace(",-", "-");
                                    summary = summary.Replace(", -", "-");
                                    // add a finding
                                    _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: "Incorrect Page Size", overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { pdf, summary });
                                }
                            }
                        }
                    }
                    else
                    {
                        // A4 - Letter
                        try
                        {
                            // Skip(pageno) makes page_number zero-based. An index past the last
                            // page makes FirstOrDefault return null.
                            PdfDictionary pageDict = document.EnumeratePageDictionaries().Skip(pageno).FirstOrDefault();

                            // Measured and converted the same way as in the all-pages loop.
                            float pageWidth = _pdfium.GetPageWidth(pageDict);
                            decimal actualPageWidth = Math.Abs(Convert.ToDecimal(pageWidth.ToString("F")));
                            float pageHeight = _pdfium.GetPageHeight(pageDict);
                            decimal actualPageHeight = Math.Abs(Convert.ToDecimal(pageHeight.ToString("F")));
                            decimal actualPageWidthPts = 25.4m * actualPageWidth / 72;
                            decimal actualPageHeightPts = 25.4m * actualPageHeight / 72;

                            if (useScaledSize)
                            {
                                pageWidth = _pdfium.GetPageScaledWidth(pageDict);
                                actualPageWidth = Math.Abs(Convert.ToDecimal(pageWidth.ToString("F")));
                                pageHeight = _pdfium.GetPageScaledHeight(pageDict);
                                actualPageHeight = Math.Abs(Convert.ToDecimal(pageHeight.ToString("F")));
                                actualPageWidthPts = 25.4m * actualPageWidth / 72;
                                actualPageHeightPts = 25.4m * actualPageHeight / 72;
                            }
                            // is a4
                            bool a4 = true;
                            if ((actualPageWidthPts > a4WidthThresholdAdd || actualPageHeightPts > a4TotalThresholdAdd) || actualPageWidthPts < a4WidthThresholdSubtract || actualPageHeightPts < a4TotalThresholdSubtract)
                            {
                                if ((actualPageWidthPts > a4TotalThresholdAdd || actualPageHeightPts > a4WidthThresholdAdd) || (actualPageWidthPts < a4TotalThresholdSubtract || actualPageHeightPts < a4WidthThresholdSubtract))
                                {
                                    a4 = false;
                                }
                            }
                            // is letter
                            bool letter = true;
                            if ((actualPageWidthPts > letterWidthThresholdAdd || actualPageHeightPts > letterTotalThresholdAdd) || actualPageWidthPts < letterWidthThresholdSubtract || actualPageHeightPts < letterTotalThresholdSubtract)
                            {
                                if ((actualPageWidthPts > letterTotalThresholdAdd || actualPageHeightPts > letterWidthThresholdAdd) || (actualPageWidthPts < letterTotalThresholdSubtract || actualPageHeightPts < letterWidthThresholdSubtract))
                                {
                                    letter = false;
                                }
                            }

                            // Success is set to true here and lowered only when the page fits
                            // neither format.
                            if (!string.IsNullOrEmpty(saveSuccessTo))
                            {
                                _engine.SetVariable<string>(saveSuccessTo, "true");
                            }

                            // A4 takes precedence over Letter when both match; allow_mix plays no
                            // part for a single page.
                            if (!a4 && !letter)
                            {
                                if (!string.IsNullOrEmpty(saveResultToVar))
                                {
                                    _engine.SetVariable<string>(saveResultToVar, "Invalid");
                                }
                                if (!string.IsNullOrEmpty(saveSuccessTo))
                                {
                                    _engine.SetVariable<string>(saveSuccessTo, "false");
                                }
                            }
                            else if (a4 && !string.IsNullOrEmpty(saveResultToVar))
                            {
                                _engine.SetVariable<string>(saveResultToVar, "A4");
                            }
                            else if (letter && !string.IsNullOrEmpty(saveResultToVar))
                            {
                                _engine.SetVariable<string>(saveResultToVar, "Letter");
                            }
                        }
                        catch (Exception ex)
                        {
                            // This message reports pageno, the zero-based index, not the 1-based
                            // number used in all-pages mode.
                            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error getting page size for page {pageno}", ex);
                        }
                    }
                }
                finally
                {
                    // Restores the caller's culture on every path out of the measuring code.
                    Thread.CurrentThread.CurrentCulture = inCulture;
                }
            }
            finally
            {
                // Disposing here covers both branches and any exception from them.
                if (document != null)
                    document.Dispose();
            }
        }
    }
}
