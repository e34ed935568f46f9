/*
 * Extracts the visible text of the selected pages of a PDF, optionally limited to a rectangle, and
 * returns it either as one concatenated string or as XML with one page element per page. Execute
 * reads every parameter, stops early if the context says to ignore the document, and loads it
 * through the context. It then walks the selected pages, collecting their text and recording any
 * per-page errors. After the loop it reports those errors and sends the result to a file, a
 * variable and/or the report, depending on which parameters are set.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf;

public class ExtractTextAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<ExtractTextAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Names of the parameters this action reads; the rect_* values go straight to GetVisibleText
    /// with no unit conversion.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "show_ignored",
        "pages",
        "save_result_to_var",
        "save_result_to_file",
        "show_in_report",
        "save_error_to",
        "save_success_to",
        "report_error",
        "save_as_xml",
        "replace_invalid_xml_chars_with",
        "rect_top",
        "rect_left",
        "rect_width",
        "rect_height"
    };

    public virtual string Id => ActionIds.ExtractText.ToString()!;
    public virtual string Category => "PDFIUM";
    public string Subject => "Text";
    public string Name => "Extract Text from Pages";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A null resolved path becomes an empty string, so IgnoreThisDocument and LoadPdfFile
        // always receive a string.
        string pdfFile = parameters.GetParameterResolvedEx("pdf")?? string.Empty;
        string ignoreFileList = parameters.GetParameter("ignore_file_list");
        bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        string pageSelection = parameters.GetParameterResolved("pages", defaultValue: string.Empty);
        string saveResultToVar = parameters.GetParameter("save_result_to_var", string.Empty);
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", defaultValue: string.Empty);
        bool showInReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty);
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty);
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
        bool saveAsXml = _engine.BoolFromString(parameters.GetParameterResolved("save_as_xml", defaultValue: "false"));
        string replaceInvalidXmlCharsWith = parameters.GetParameterResolved("replace_invalid_xml_chars_with", defaultValue: string.Empty);
        string rectTopStr = parameters.GetParameterResolved("rect_top", defaultValue: string.Empty);
        string rectLeftStr = parameters.GetParameterResolved("rect_left", defaultValue: string.Empty);
        string rectWidthStr = parameters.GetParameterResolved("rect_width", defaultValue: string.Empty);
        string rectHeightStr = parameters.GetParameterResolved("rect_height", defaultValue: string.Empty);

        // When the document is ignored, the action returns before any result or error variable is
        // written.
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            return;

        PdfDocument loadedFile;
        try
        {
            // A load failure is logged and handed to HandleError with a localized message and the
            // file name, and then nothing is extracted.
            loadedFile = _context.LoadPdfFile(_compatMode, pdfFile);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, true, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
            return;
        }


        using (PdfDocument pdfDocument = loadedFile)
        {
            XmlDocument xmlDoc = new();
            // The root element must exist before the loop, because page nodes are appended to
            // DocumentElement; with no pages extracted, the XML is just the empty root.
            xmlDoc.AppendChild(xmlDoc.CreateElement("root"));
            Dictionary<int, string> errors = [];
            string combinedText = string.Empty;
            int numPages = pdfDocument.GetPageCount();

            // An empty or unparsable page selection falls back to a default selection built over
            // all numPages.
            PageSelection pagesToProcess = PageSelection.TryParse(pageSelection, numPages, out var selection) ? selection : new PageSelection(true, numPages, null);

            // Parsing uses UsEnglishCulture, so "12.5" reads the same under any thread culture;
            // empty or unparsable values become 0.
            double rectTop = double.TryParse(rectTopStr, Common.UsEnglishCulture, out double rectTopVal) ? rectTopVal : 0;
            double rectLeft = double.TryParse(rectLeftStr, Common.UsEnglishCulture, out double rectLeftVal) ? rectLeftVal : 0;
            double rectWidth = double.TryParse(rectWidthStr, Common.UsEnglishCulture, out double rectWidthVal) ? rectWidthVal : 0;
            double rectHeight = double.TryParse(rectHeightStr, Common.UsEnglishCulture, out double rectHeightVal) ? rectHeightVal : 0;

            // Page indices are zero-based; XML numbers and error messages add 1, so index 0
            // appears as "Page 1".
            var processablePages = Enumerable.Range(0, numPages).Where(pagesToProcess.IsPageSelected);
            foreach (int i in processablePages)
            {
                PdfTextPage textPage;
                // If LoadPage returns null, textPage is also null and the page contributes an
                // empty string, because a using on null is allowed.
                using (PdfPage page = pdfDocument.LoadPage(i))
                using (textPage = page?.LoadTextPage())
                {
                    try
                    {
                        // A failure on one page is stored in errors under its index and the loop
                        // continues with the next page; pages are joined with no separator.
                        string content = textPage?.GetVisibleText(rectLeft, rectTop, rectWidth, rectHeight) ?? string.Empty;
                        if (saveAsXml)
                        {
                            var page_node = xmlDoc.DocumentElement.AppendChild(xmlDoc.Child("page", string.Empty, xmlDoc.Attr("number", (i + 1).ToString())));
                            // Characters that XML cannot hold are replaced with
                            // replace_invalid_xml_chars_with before being set as the node text.
                            page_node.InnerText = XmlHelper.MakeStringXmlCompliant(content, replaceInvalidXmlCharsWith);
                        }
                        combinedText += content;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(i, ex.Message);
                    }
                }
            }

            // Each page error is passed to HandleError separately, with no error variable, and is
            // also joined for saveErrorTo, e.g. "Page 3: msg;Page 5: msg;"; with no errors the
            // variable is set to an empty string.
            StringBuilder errorSb = new();
            foreach (int key in errors.Keys)
            {
                _engine.HandleError(action, saveSuccessTo, null, reportError, pdfFile, $"Page {key + 1}: {errors[key]}");
                errorSb.Append($"Page {key + 1}: {errors[key]}" + ";");
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, errorSb.ToString());
            }
            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    // A failed save is reported through HandleError but does not stop the variable
                    // and report outputs below.
                    if (saveAsXml)
                    {
                        xmlDoc.Save(saveResultToFile);
                    }
                    else
                    {
                        System.IO.File.WriteAllText(saveResultToFile, combinedText);   
                    }                    
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error saving text to : " + saveResultToFile, ex);
                }
            }
            if (!string.IsNullOrEmpty(saveResultToVar))
            {
                if (saveAsXml)
                {
                    // XML output goes through SetVariableWithIndirection, while plain text uses
                    // SetVariable.
                    _engine.SetVariableWithIndirection(saveResultToVar, xmlDoc.OuterXml);
                }
                else
                {
                    _engine.SetVariable(saveResultToVar, combinedText);
                }                    
            }
            if (showInReport)
            {
                // The report shows the same value that save_as_xml selects for the file and the
                // variable.
                var valueToShow = saveAsXml ? xmlDoc.OuterXml : combinedText;
                _engine.Reporting.AddFinding(action, null, null, "Text", false, false, false, [valueToShow]);
            }
        }
    }

}
