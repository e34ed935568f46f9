/*
 * Measures the effective resolution of each image XObject reachable from a page's resources and
 * returns the findings as XML. Execute loads the document and walks the page dictionaries in
 * order. For each page it calls EnumXObjects, which visits XObjects depth-first and hands each one
 * to a callback that divides the image's pixel size by the page box size in inches. Each image
 * becomes one page element under a single root, and the XML is then written to a variable, a file,
 * or both.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.Pdf.Yapp;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetImageResolutionAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "pdf",
            "ignore_file_list",
            "show_ignored",
            "hide_findings",
            "save_result_to_var",
            "save_result_to_file",
            "save_success_to",
            "save_error_to",
            "scanned_only"
        };

        public GetImageResolutionAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetImageResolutionAction> logger)
            : base(engine, backboneManager, context, logger) { }

        public virtual string Id => ActionIds.GetImageResolution.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Get image resolution (BETA)";

        public string LicenseKey => "PDF";

        /// <summary>
        /// Visits XObjects in pre-order, so the callback sees an XObject before the XObjects nested
        /// in its own Resources. For example, form X0 using image Im1 gives callbacks for X0 then
        /// Im1. Only entries whose Type name equals "XObject" are passed on. An entry that comes
        /// back null fails that comparison and is skipped together with anything beneath it.
        /// </summary>
        static void EnumXObjects(PdfDictionary parent, Action<PdfDictionary> callback)
        {
            PdfDictionary xObjDict = parent.GetDictionaryValue("Resources")?.GetDictionaryValue("XObject");
            if (xObjDict == null)
            {
                return;
            }
            //let's get the keys, since we need them for obtaining the dictionaries
            IEnumerable<PdfDictionary?> xObjects = from key in xObjDict.GetKeys() select xObjDict.GetDictionaryValue(key) into d
                where string.Equals("XObject", d?.GetNameValue("Type"))
                select d;
            foreach (PdfDictionary xObj in xObjects)
            {   
                callback.Invoke(xObj);
                EnumXObjects(xObj, callback);    //recursive, xobjects can contain other xobjects
            }
        }

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string pdf = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            string ignoreFileListFile = parameters.GetParameter("ignore_file_list");
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            bool scannedDocsOnly = _engine.BoolFromString(parameters.GetParameter("scanned_only", "false"));
            //GetParameterResolved is used to get dynamic values from variables.
            bool dontFail = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));

            string saveResultToVar = parameters.GetParameterResolved("save_result_to_var", false, string.Empty).Trim();
            string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();
            string saveSuccessToVar = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
            string saveErrorToVar = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

            // Outputs are reset before the ignore check, so an early return still leaves them
            // known: error and result empty, success "true" unless HandleError is later given
            // these names.
            if (!string.IsNullOrEmpty(saveErrorToVar))
                _engine.SetVariable(saveErrorToVar, string.Empty);
            if (!string.IsNullOrEmpty(saveResultToVar))
                _engine.SetVariable(saveResultToVar, string.Empty);
            if (!string.IsNullOrEmpty(saveSuccessToVar))
                _engine.SetVariable(saveSuccessToVar, "true");

            // An ignored document ends the action here, with the variables as just reset.
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreFileListFile, showIgnored, this._logger, true))
                return;
            PdfDocument pdfDoc;
            try
            {
                pdfDoc = _context.LoadPdfFile(_compatMode, pdf);
            }
            catch (Exception ex)
            {
                // A load failure is logged and reported under a localized message, and no XML is
                // produced. This report passes true whatever hide_findings says, while the later
                // reports pass its inverse.
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(this._logger, ex, ex.Message);
                this._engine.HandleError(action, saveSuccessToVar, saveErrorToVar, true,
                    this._engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", @"Document(s) could not be opened"),
                    pdf, null);
                return;
            }
            // Disposes the document whenever Execute leaves, including the early return for text
            // pages and the exits through the catch blocks.
            using var document = pdfDoc;
            try
            {
                //Setup result xml file
                XmlDocument xDoc = new XmlDocument();
                // Images are appended under this single root, so a document without images yields
                // just an empty root.
                xDoc.AppendChild(xDoc.CreateElement("root"));

                int pageIndex = 0;  //page number
                foreach (PdfDictionary page in pdfDoc.EnumeratePageDictionaries())
                {
                    //We do page by page check in case a large file contains 
                    //It may be quicker to check the file level but, we can change that if required
                    if (scannedDocsOnly)
                    {
                        // A Font dictionary in a page's Resources counts as text. The first such
                        // page reports an error and returns before any variable or file is
                        // written, discarding entries from earlier pages.
                        PdfDictionary? fonts = page.GetDictionaryValue("Resources")?.GetDictionaryValue("Font");
                        if (fonts != null)
                        {
                            this._engine.HandleError(action, saveSuccessToVar, saveErrorToVar, !dontFail, string.Empty, "Document contains text and cannot be processed, documents must contain scanned content only.", null);
                            return;
                        }
                    }

                    //get page size. ideally we should use mediabox property as this describes the physical slice of paper
                    //with cropbox we can not be sure documents have defined one and it can vary by reader vendor.
                    //however some documents have poorly defines mediabox and needs cropbox.
                    var mediabox = page.GetArrayValue("CropBox") ?? page.GetArrayValue("MediaBox");
                    // The box is read as x0 y0 x1 y1. Without CropBox or MediaBox, a 612 by 792
                    // box is assumed, which is 8.5 by 11 inches at 72 units per inch.
                    float[] mBoxCoordinates = mediabox?.GetFloats().ToArray() ?? new float[4] { 0, 0, 612, 792 };
                    //This is hypothetical page width, so to get real image dpi we must factor in CTM skew
                    float pageWidth = MathF.Round(MathF.Abs(mBoxCoordinates[2] - mBoxCoordinates[0]), 2);
                    // The absolute difference keeps sizes positive when corners come in reverse
                    // order. The two-decimal rounding happens before these values feed the
                    // division and the box attributes.
                    float pageHeight = MathF.Round(MathF.Abs(mBoxCoordinates[3] - mBoxCoordinates[1]), 2);

                    // Shared with the callback and reset for each page. Every XObject carrying a
                    // Matrix overwrites it, so an image's ctm is the Matrix last seen on this
                    // page, possibly from an enclosing form.
                    string matrix = string.Empty;
                    //enumerate the Resources dictionary to find XObjects
                    EnumXObjects(page, xObj =>
                    {
                        //matrix for skewing
                        IEnumerable<float>? mtx = xObj.GetArrayValue("Matrix")?.GetFloats();
                        if (mtx != null)
                        {
                            // US English formatting keeps a decimal point, and values are
                            // space-separated in brackets, e.g. [1 0 0 1 0 0].
                            matrix = "[" + string.Join(' ', mtx.Select(f => f.ToString(Common.UsEnglishCulture))) + "]";
                        }
                        // Forms and other non-images stop here, but their Matrix is already
                        // recorded. EnumXObjects still recurses into their children regardless of
                        // what the callback does.
                        if (!string.Equals("Image", xObj.GetNameValue("Subtype")))
                            return;
                        //image mask is set to 1 for bilevel only and CropBox must represent the clip size 
                        bool isMask = xObj.GetBooleanValue("ImageMask");

                        float width = xObj.GetFloatValue("Width");
                        float height = xObj.GetFloatValue("Height");
                        // Pixels divided by box inches, rounded to whole numbers. For example, a
                        // 2550 by 3300 image on a 612 by 792 box gives 2550 / 8.5 = 300 and 3300 /
                        // 11 = 300. The image's placement scale is not part of the figure.
                        float ppiX = MathF.Round(width / (pageWidth / 72f), 0);
                        float ppiY = MathF.Round(height / (pageHeight / 72f), 0);

                        XmlElement pageElement = XmlHelper.Child(xDoc, "page", string.Empty);
                        // The counter is zero-based, so one is added. A page with several images
                        // yields several elements with the same number.
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "pageno", (pageIndex + 1).ToString()));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "is_mask", isMask.ToString()));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "width", width.ToString(Common.UsEnglishCulture)));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "height", height.ToString(Common.UsEnglishCulture)));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "x_ppi", ppiX.ToString(Common.UsEnglishCulture)));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "y_ppi", ppiY.ToString(Common.UsEnglishCulture)));
                        if (!string.IsNullOrEmpty(matrix))
                            pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "ctm", matrix));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "box_width", pageWidth.ToString(Common.UsEnglishCulture)));
                        pageElement.Attributes.Append(XmlHelper.Attr(xDoc, "box_height", pageHeight.ToString(Common.UsEnglishCulture)));
                        xDoc.DocumentElement.AppendChild(pageElement);
                    });

                    ++pageIndex;
                }

                if (!string.IsNullOrEmpty(saveResultToVar))
                    _engine.SetVariableWithIndirection(saveResultToVar, xDoc.OuterXml);
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // A failed save is reported on its own and leaves the variable set just above
                    // intact.
                    try
                    {
                        xDoc.Save(saveResultToFile);
                    }
                    catch(Exception ex)
                    {
                        this._engine.HandleError(action, saveSuccessToVar, saveErrorToVar, !dontFail, string.Empty,
                        "Error saving image resolution to file. ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception while walking pages is reported, and nothing is stored
                // because the saves follow the loop.
                this._engine.HandleError(action, saveSuccessToVar, saveErrorToVar, !dontFail, string.Empty,
                    "Error checking for image resolution. ", ex);

                return;
            }
        }
    }
}
