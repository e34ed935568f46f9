/*
 * Measures the size of one page or every page of a PDF and returns it as XML text: a root element
 * with one page element per measured page. Each page element holds width and height in points,
 * inches and millimetres, optional scaled sizes, and the rotation in degrees. Execute sets success
 * false, lets the context skip ignored documents, loads the document, and measures under a US
 * English culture that a finally block restores. The text goes to a variable, a file, or both; a
 * failing page is reported through HandleError without stopping the others.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetPageDimensionsAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            PdfiumActionParameters.PDF,
            PdfiumActionParameters.IGNORE_FILE_LIST,
            PdfiumActionParameters.SAVE_RESULT_TO_VAR,
            PdfiumActionParameters.SAVE_RESULT_TO_FILE,
            PdfiumActionParameters.SHOW_IGNORED,
            PdfiumActionParameters.PAGE_NUMBER,
            PdfiumActionParameters.SAVE_SUCCESS_TO,
            PdfiumActionParameters.SAVE_ERROR_TO,
            PdfiumActionParameters.REPORT_ERROR,
        };

        public virtual string Id => ActionIds.GetPageDimensions.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Pages";

        public string Name => "Get Page Size";

        public string LicenseKey => "PDF";

        public GetPageDimensionsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPageDimensionsAction> logger) :
            base(engine, backboneManager, context, logger)
        {
        }

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var pdfFile = parameters.GetParameterResolvedEx(PdfiumActionParameters.PDF, false) ?? string.Empty;
            var ignoreFileList = parameters.GetParameter(PdfiumActionParameters.IGNORE_FILE_LIST);
            var showIgnored = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.SHOW_IGNORED, "false"));
            // The result variable name comes from SAVE_RESULT_TO_VAR, with SAVE_RESULT_TO as its
            // default when the first is not set.
            var saveResultTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_RESULT_TO_VAR, false, parameters.GetParameterResolved(PdfiumActionParameters.SAVE_RESULT_TO, false, string.Empty)).Trim();
            var saveDimsToFile = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_RESULT_TO_FILE, false, string.Empty).Trim();
            var pageNumber = parameters.GetParameterResolved(PdfiumActionParameters.PAGE_NUMBER, false, string.Empty).Trim();
            var saveSuccessTo = parameters.GetParameter(PdfiumActionParameters.SAVE_SUCCESS_TO, string.Empty)?.Trim();
            // Off by default; when true, each page element also gets the six scaled_ attributes.
            var includeScaledSize = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.INCLUDE_SCALED_SIZE, "false"));

            var reportError = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.REPORT_ERROR, "false"));
            var saveErrorTo = parameters.GetParameter(PdfiumActionParameters.SAVE_ERROR_TO, string.Empty);

            // This will be set to true once the document has been opened
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, "false");

            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            {
                return;
            }

            PdfDocument document;
            try
            {
                document = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                if (!Common.PdfFileNotFound(ex, pdfFile))
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault(WorkflowConstants.I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID, "Document(s) could not be opened"), pdfFile);
                // After HandleError the error variable is overwritten with a fixed text, so it
                // reads Could not open document even when the file was only missing and
                // HandleError was skipped.
                if (!string.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            using (document)
            {
                // The culture is switched so decimal ToString writes a period and
                // Convert.ToDecimal parses the same text back. The finally block restores the
                // saved culture on every exit, including exceptions.
                var savedCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
                try
                {
                    // Nothing entered for page number, use first page.
                    int pageNo = int.TryParse(pageNumber, out int parsedPage) ? parsedPage : 0;
                    // Success turns true once the document is open, even if measuring a page fails
                    // later.
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine.SetVariable(saveSuccessTo, "true");
                    }

                    // User entered
                    //      * for page number, asterisk means all pages
                    //      number entered, use number
                    if (pageNumber.Equals("*"))
                    {
                        pageNo = -1;
                    }

                    var result = new XmlDocument();
                    // The result always has a root element, so a page that fails to load still
                    // yields a root with no page element.
                    result.AppendChild(XmlHelper.Child(result, "root", string.Empty));
                    if (pageNumber.Equals("*"))
                    {
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                        {
                            _engine.SetVariable(saveSuccessTo, "true");
                        }

                        // All pages, get dimensions for each page
                        for (int i = 0; i < document.GetPageCount(); i++)
                        {
                            try
                            {
                                // Each page is loaded, measured and disposed within one iteration;
                                // the surrounding try lets a failing page be reported while later
                                // pages are still measured.
                                using var page = document.LoadPage(i);

                                // Here the size getters are passed 2 and MidpointRounding.ToEven,
                                // unlike the single-page branch, which uses their default
                                // overloads; the text is parsed back as decimal for the unit
                                // conversions.
                                var width = Convert.ToDecimal(page.GetWidth(2, MidpointRounding.ToEven).ToString());
                                var height = Convert.ToDecimal(page.GetHeight(2, MidpointRounding.ToEven).ToString());
                                // Points to millimetres: one point is 25.4/72 mm, written as
                                // 254/720. A 612 pt wide page gives 612 / 72 = 8.5 inches and 254
                                // × 612 / 720 = 215.9 mm.
                                var mmWidth = (254 * width) / 720;
                                var mmHeight = (254 * height) / 720;

                                // The number attribute is one-based, i + 1, while LoadPage takes
                                // the zero-based i.
                                var pageNode = result.DocumentElement.AppendChild(XmlHelper.Child(result, "page", "", XmlHelper.Attr(result, "number", (i + 1).ToString())));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "width", page.GetWidth(2, MidpointRounding.ToEven).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "width_inches", (width / 72).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "width_mm", mmWidth.ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "height", page.GetHeight(2, MidpointRounding.ToEven).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "height_inches", (height / 72).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "height_mm", mmHeight.ToString()));
                                // The scaled sizes reuse the width and height variables and repeat
                                // the same inch and millimetre formulas.
                                if (includeScaledSize)
                                {
                                    width = Convert.ToDecimal(page.GetScaledWidth(2, MidpointRounding.ToEven).ToString());
                                    height = Convert.ToDecimal(page.GetScaledHeight(2, MidpointRounding.ToEven).ToString());
                                    mmWidth = (254 * width) / 720;
                                    mmHeight = (254 * height) / 720;
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width", page.GetScaledWidth(2, MidpointRounding.ToEven).ToString()));
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width_inches", (width / 72).ToString()));
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width_mm", mmWidth.ToString()));
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height", page.GetScaledHeight(2, MidpointRounding.ToEven).ToString()));
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height_inches", (height / 72).ToString()));
                                    pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height_mm", mmHeight.ToString()));
                                }
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "rotate", page.GetRotation().ToDegrees().ToString()));
                            }
                            catch (Exception ex)
                            {
                                // The message names the zero-based index i, one less than that
                                // page's number attribute.
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error getting page size for page {i}", ex);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // In this branch the number is the zero-based page index, as in
                            // CheckPageDimensions; the "number" attribute below is one-based, as in
                            // the all-pages output.
                            using var page = document.LoadPage(pageNo);
                            var width = Convert.ToDecimal(page.GetWidth().ToString());
                            var height = Convert.ToDecimal(page.GetHeight().ToString());
                            var mmWidth = (254 * width) / 720;
                            var mmHeight = (254 * height) / 720;

                            // For example, PAGE_NUMBER 2 loads the third page and writes number 3;
                            // empty or non-numeric input loads index 0 and writes number 1.
                            var pageNode = result.DocumentElement.AppendChild(XmlHelper.Child(result, "page", "", XmlHelper.Attr(result, "number", (pageNo + 1).ToString())));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "width", page.GetWidth().ToString()));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "width_inches", (width / 72).ToString()));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "width_mm", mmWidth.ToString()));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "height", page.GetHeight().ToString()));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "height_inches", (height / 72).ToString()));
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "height_mm", mmHeight.ToString()));
                            if (includeScaledSize)
                            {
                                width = Convert.ToDecimal(page.GetScaledWidth().ToString());
                                height = Convert.ToDecimal(page.GetScaledHeight().ToString());
                                mmWidth = (254 * width) / 720;
                                mmHeight = (254 * height) / 720;
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width", page.GetScaledWidth().ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width_inches", (width / 72).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_width_mm", mmWidth.ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height", page.GetScaledHeight().ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height_inches", (height / 72).ToString()));
                                pageNode.Attributes.Append(XmlHelper.Attr(result, "scaled_height_mm", mmHeight.ToString()));
                            }
                            pageNode.Attributes.Append(XmlHelper.Attr(result, "rotate", page.GetRotation().ToDegrees().ToString()));
                        }
                        catch (Exception ex)
                        {
                            // An exception from LoadPage lands here before any page element is
                            // added; the message gives the zero-based index.
                            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, $"Error getting page size for page {pageNo}", ex);
                        }
                    }
                    // Every comma is removed from the serialized XML, including any inside
                    // attribute values; both the variable and the file get this stripped text.
                    var resultText = result.OuterXml.Replace(",", "");
                    if (!string.IsNullOrEmpty(saveResultTo))
                        _engine.SetVariableWithIndirection(saveResultTo, resultText);
                    // The file is written by parsing the stripped text into a new XmlDocument and
                    // saving it to the given path. A failure there goes to HandleError and leaves
                    // the variable already set unchanged.
                    if (!string.IsNullOrEmpty(saveDimsToFile))
                    {
                        try
                        {
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(resultText);
                            xmlDoc.Save(saveDimsToFile);
                        }
                        catch (Exception ex)
                        {
                            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error saving result to file " + saveDimsToFile, ex);
                        }
                    }
                    return;
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = savedCulture;
                }
            }
        }
    }
}
