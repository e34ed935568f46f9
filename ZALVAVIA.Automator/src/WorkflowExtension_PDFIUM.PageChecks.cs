/*
 * Runs three exported page checks on a PDF: one for blank pages, one for content inside required
 * margins, and one for text below a minimum font size. Each check reads its action parameters and
 * returns early for ignored, non-.pdf or test-mode runs. It switches the thread culture to en-US
 * for number parsing and formatting, and opens the document unless an open PDFEx arrives through
 * modParams. It then walks the selected pages, records each hit as a page element under an XML
 * root, restores the culture, and closes only a document it opened itself. Finally it passes the
 * XML to an optional file, an optional variable pair and an optional report finding, with errors
 * routed through Extension.HandleError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using System.IO;
using System.Threading;
using System.Globalization;

using System.Windows;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Enums;

using System.Xml;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Flags a page as blank when it has no page objects, or when IsEmptyRegion finds nothing
        /// inside the page rectangle shrunk by the four margins, so content lying only in the
        /// margins still counts as blank. Unparsable margins fall back to 0, which means the whole
        /// page is tested.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{856F7C1A-48C6-4955-811C-471B7A96ED25}", Category = "PDFIUM", Subject = "Pages", Check = "Find blank pages", Parameters = "pdf,ignore_file_list,pages,show_ignored,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,margin_top,margin_left,margin_right,margin_bottom", LicKey = "PDF")]
        public void pdfium_FindBlankPages(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // get local action parameter values
            int executionSequence = Extension.GetActionParamsIndex(activity, modParams);
            // The index from GetActionParamsIndex picks which implementation of the activity
            // supplies the stored parameters; modParams is passed beside them to every lookup
            // below.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[executionSequence].ActionParameters;

            string     file             = Extension.GetParamResolved  (P_PDF,                actionParams, modParams, false);
            string     ignoreFileList   = Extension.GetParam          (P_IGNORE_FILE_LIST,    actionParams, modParams);
            string     pages            = Extension.GetParamResolved  ("pages",              actionParams, modParams, false, "");
            // Flag parameters arrive as text and go through Misc.BoolFromString, with "false" as
            // the fallback when the parameter is absent.
            bool       showIgnored      = Misc.BoolFromString(Extension.GetParam          ("show_ignored",        actionParams, modParams, "false"));
            string     save_var         = Extension.GetParam          ("save_result_to_var",  actionParams, modParams, "");
            string     save_file        = Extension.GetParamResolved  ("save_result_to_file", actionParams, modParams, false, "");
            bool       show_report      = Misc.BoolFromString(Extension.GetParam          ("show_in_report",      actionParams, modParams, "false"));
            string     save_error_to    = Extension.GetParamResolved  ("save_error_to",      actionParams, modParams, false, "");
            string     save_success_to  = Extension.GetParamResolved  ("save_success_to",    actionParams, modParams, false, "");
            bool       report_error     = Misc.BoolFromString(Extension.GetParamResolved  ("report_error",        actionParams, modParams, false, "false"));

            string     margin_top       = Extension.GetParamResolved  ("margin_top",         actionParams, modParams, false, "");
            string     margin_left      = Extension.GetParamResolved  ("margin_left",        actionParams, modParams, false, "");
            string     margin_right     = Extension.GetParamResolved  ("margin_right",       actionParams, modParams, false, "");
            string     margin_bottom    = Extension.GetParamResolved  ("margin_bottom",      actionParams, modParams, false, "");

            // not an error condition
            if (pdfium_IgnoreThisDocument(activity, executionSequence, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test runs stop here, after the ignore check, so no document is opened and no result
            // variable is written.
            if (activity.IsTest)
                return;

            // The current culture is copied by name so it can be rebuilt at every exit. The en-US
            // culture set next makes Double.TryParse read the margins with a '.' decimal point and
            // makes the double-to-string calls below write one, which keeps the comma-separated
            // rectangle strings parseable.
            CultureInfo currCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture= new CultureInfo("en-US");

            // A margin that is empty or not a number becomes 0, so an empty margin_left, for
            // example, lets the tested area start at the page's left edge.
            double left = 0;
            if (!Double.TryParse(margin_left, out left))
                left = 0;
            double right = 0;
            if (!Double.TryParse(margin_right, out right))
                right = 0;
            double top = 0;
            if (!Double.TryParse(margin_top, out top))
                top = 0;
            double bottom = 0;
            if (!Double.TryParse(margin_bottom, out bottom))
                bottom = 0;

            // set the save success to true right away (failure sets it to false)
            if (!String.IsNullOrEmpty(save_success_to))
                Extension.SetVariable(save_success_to, "true");

            // use an already opened document if one was passed in
            PDFEx pdfEx;
            // closePDF records ownership: only a document loaded here is closed at the end, while
            // a PDFEx passed in under P_PDFEX stays open for the caller.
            bool closePDF = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
               pdfEx = pdfium_TryLoadPDF(file, modParams, true, false);
               closePDF = true;
            }
            else
                pdfEx = modParams[P_PDFEX].Value as PDFEx;

            // the document could not be opened
            if (pdfEx.PdfiumDoc == null)
            {
                // HandleError receives the success and error variable names, and the error
                // variable is then set to a fixed text describing the failed open.
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);

                // set the save error parameter
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");

                // The culture is restored here because this return skips the restore after the
                // page loop.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());
                return;
            }

            // create a XML document containing general data about this document processing
            XmlDocument document = new XmlDocument();
            // The single root element collects one page child per hit; an empty root is still
            // saved and stored when no page qualifies.
            document.AppendChild(document.CreateElement("root"));

            // iterate over the pages
            try
            {
                // An empty or "*" pages value leaves the collection empty, and an empty collection
                // means every page is checked. Otherwise the value is split on commas, so
                // "1,3,last" gives the entries "1", "3" and "last" before ResolvePages.
                List<String> pageCollection = new List<String>();

                if (!pages.Equals("*") && !String.IsNullOrEmpty(pages)) {
                    String[] arrPages = pages.Split(new char[] { ',' });
                    pageCollection.AddRange(arrPages);
                }

                // check the page collection for first and last and replace with the actual numbers 
                pageCollection = ResolvePages(pageCollection);

                // check if the last page should also be added
                if (pages.ToLower().Contains("last")) {
                    // The page count is appended as text, so "last" on a 12-page document adds
                    // "12". The test is case-insensitive and matches "last" anywhere in the pages
                    // value.
                    pageCollection.Add(pdfEx.PdfiumDoc.Pages.Count.ToString());
                }

                // convert from MM to internal units
                top = MMToUnits(top);
                // The margins go through MMToUnits before use because they are combined below with
                // the page Width and Height.
                left = MMToUnits(left);
                right = MMToUnits(right);
                bottom = MMToUnits(bottom);

                Dictionary<int, string> parseErrorList = new Dictionary<int, string>();

                // progressReportIndict counts up to 100 and is reset there, so progress is
                // reported on pages 100, 200 and so on. progressIndex keeps the running position
                // for the "name (n/total)" message and counts pages the selection skips as well.
                int progressReportIndict = 0;
                int progressIndex = 0;
                foreach (PdfPage pdfPage in pdfEx.PdfiumDoc.Pages)
                {
                    progressReportIndict++;
                    progressIndex++;

                    if (progressReportIndict == 100 && !(activity is null))
                    {
                        progressReportIndict = 0;
                        activity.ReportProgress(Path.GetFileName(pdfEx.File) + " (" + progressIndex.ToString() + "/" + pdfEx.PdfiumDoc.Pages.Count.ToString() + ")", -1, -1);
                    }

                    // PageIndex is zero-based; adding 1 gives the one-based number used in the
                    // selection, the XML and the report.
                    int pageIndex = pdfPage.PageIndex + 1;

                    // Matching is by exact string, so an entry must equal the page number's
                    // decimal text to select that page.
                    if (pageCollection.Count > 0 && !pageCollection.Contains( pageIndex.ToString() ))
                       continue;

                    string parseError = "";

                    // The content area starts at (left, top) and spans the page minus both
                    // opposite margins. Math.Max keeps width and height at zero or above, since
                    // Rect refuses negative sizes. Example: a 600-unit-wide page with left and
                    // right of 50 gives a width of 500, while margins summing past the page width
                    // give 0.
                    string rectVal = left.ToString() + "," + top.ToString()+ "," + Math.Max(0, (pdfPage.Width-right-left)).ToString() + "," + Math.Max(0, (pdfPage.Height-bottom-top)).ToString();
                    System.Windows.Rect rect = System.Windows.Rect.Parse(rectVal);

                    // A null or empty PageObjects marks the page blank without calling
                    // IsEmptyRegion; the false argument is the same parameter that the margin
                    // check fills from ignore_images.
                    if (pdfPage.PageObjects is null || pdfPage.PageObjects.Count == 0 || IsEmptyRegion(pdfPage, rect, false))
                    {
                        // Only blank pages get a page element, carrying their number and
                        // is_blank="true".
                        XmlNode node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                        node.Attributes.Append(XmlHelper.Attr(document, "is_blank", "true"));
                    }

                    // also add all parse errors to the list
                    if (!String.IsNullOrEmpty(parseError))
                        parseErrorList.Add(pageIndex, parseError);

                    // Each page is disposed right after its check, so its resources are released
                    // while the loop goes on.
                    pdfPage.Dispose();
                }

                string parseErrorString = "";
                if (parseErrorList.Count > 0)
                {
                    foreach (int pageIndex in parseErrorList.Keys)
                    {
                        // Each entry is reported with its page number and also appended to
                        // parseErrorString as "Page n: message;", which becomes the value of the
                        // error variable.
                        Extension.HandleError(activity, executionSequence, save_success_to, null, report_error, file, String.Format("Page {0}: {1}", pageIndex.ToString(), parseErrorList[pageIndex]));
                        parseErrorString += String.Format("Page {0}: {1}", pageIndex.ToString(), parseErrorList[pageIndex]) + ";";
                    }
                }

                // set the save error parameter
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, parseErrorString);
            }
            catch (Exception exc)
            {
                // An exception ends the page loop, but pages already recorded stay in the XML,
                // which is still saved and reported below.
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error processing: " + file, exc);
            }

            // The culture is restored on both the normal and the exception path, since the catch
            // above does not return.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());

            //reset the document
            try
            {
                // Errors while closing are swallowed so that saving and reporting still take
                // place.
                if (closePDF)
                    pdfEx.Close(modParams);
            }
            catch
            {
            }

            // save the document
            if (!String.IsNullOrEmpty(save_file))
            {
                try
                {
                    // A failed save is routed to HandleError and does not stop the variable and
                    // report steps that follow.
                    document.Save(save_file);
                }
                catch (Exception exc)
                {
                    Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error saving text to : " + save_file, exc);
                }
            }

            // save into result variable
            if (!String.IsNullOrEmpty(save_var))
            {
                // The result is stored through two variables: the named variable receives the name
                // of a second one, save_var plus "_", which holds the XML text. With save_var
                // "res", res becomes "res_" and res_ holds the root element's markup.
                Extension.SetVariable(save_var, save_var+"_");
                Extension.SetVariable(save_var + "_", document.OuterXml);
            }

            // report results to report activity
            if (show_report)
            {
                List<String> blankPageArray = new List<String>();
                // The XPath picks every page marked blank, in document order, and their numbers
                // become the input for the summary.
                XmlNodeList list = document.SelectNodes("//page[@is_blank='true']");
                foreach (System.Xml.XmlNode node in list)
                {
                    blankPageArray.Add( node.Attributes["number"].Value );
                }

                if (blankPageArray.Count > 0)
                {
                    string summary = "";

                    // OptimizeSummary reshapes the page list. In the loop below, an entry of "-1"
                    // stands for a range dash, which is added only if the text does not already
                    // end with "-".
                    blankPageArray = OptimizeSummary(blankPageArray);

                    foreach (string d in blankPageArray)
                    {
                        // Worked through for a list of "1", "-1", "4", "7": the text grows to "1,
                        // ", then "1, -", then "1, -4, ", then "1, -4, 7, ". The trailing comma is
                        // cut, and the replacements below turn ", -" into "-", giving "1-4, 7".
                        summary += d.Equals("-1") ? (!summary.EndsWith("-") ? "-" : "") : d + ", ";
                    }
                    if (summary.EndsWith(", "))
                        summary = summary.Remove(summary.Length - 2);

                    // The two replacements join a range start to its dash, whether or not the
                    // comma is followed by a space.
                    summary = summary.Replace(",-", "-");
                    summary = summary.Replace(", -", "-");

                    // The finding carries the file name and the page summary, and it is raised
                    // only when at least one blank page was found.
                    Extension.Finding(activity, executionSequence, "Blank Pages", false, new string[] { file, summary });
                }
            }
        }

        /// <summary>
        /// Reports, for each selected page, which of the four margin strips along the page edges
        /// contain content according to IsEmptyRegion, with ignore_images passed along. All four
        /// margins must parse as numbers, or the check ends with a parameter error before the
        /// document is opened. A page gets a page element only if at least one strip has content,
        /// and that element carries a margin_left, margin_top, margin_right or margin_bottom
        /// attribute set to "false" for each offending strip.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{20DD695D-9964-4FCD-A7E0-DE256712FFE6}", Category = "PDFIUM", Subject = "Pages", Check = "Find pages with incorrect margins", Parameters = "pdf,ignore_file_list,pages,show_ignored,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,margin_top,margin_left,margin_right,margin_bottom,ignore_images", LicKey = "PDF")]
        public void pdfium_FindPagesWithIncorrectMargins(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // get local action parameter values
            int executionSequence = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[executionSequence].ActionParameters;

            string     file             = Extension.GetParamResolved  (P_PDF,                actionParams, modParams, false);
            string     ignoreFileList   = Extension.GetParam          (P_IGNORE_FILE_LIST,    actionParams, modParams);
            string     pages            = Extension.GetParamResolved  ("pages",              actionParams, modParams, false, "");
            bool       showIgnored      = Misc.BoolFromString(Extension.GetParam          ("show_ignored",        actionParams, modParams, "false"));
            string     save_var         = Extension.GetParam          ("save_result_to_var",  actionParams, modParams, "");
            string     save_file        = Extension.GetParamResolved  ("save_result_to_file", actionParams, modParams, false, "");
            bool       show_report      = Misc.BoolFromString(Extension.GetParam          ("show_in_report",      actionParams, modParams, "false"));
            string     save_error_to    = Extension.GetParamResolved  ("save_error_to",      actionParams, modParams, false, "");
            string     save_success_to  = Extension.GetParamResolved  ("save_success_to",    actionParams, modParams, false, "");
            bool       report_error     = Misc.BoolFromString(Extension.GetParamResolved  ("report_error",        actionParams, modParams, false, "false"));

            string     margin_top       = Extension.GetParamResolved  ("margin_top",         actionParams, modParams, false, "");
            string     margin_left      = Extension.GetParamResolved  ("margin_left",        actionParams, modParams, false, "");
            string     margin_right     = Extension.GetParamResolved  ("margin_right",       actionParams, modParams, false, "");
            string     margin_bottom    = Extension.GetParamResolved  ("margin_bottom",      actionParams, modParams, false, "");
            bool       ignore_images    = Misc.BoolFromString(Extension.GetParamResolved  ("ignore_images",       actionParams, modParams, false, "false"));

            // not an error condition
            if (pdfium_IgnoreThisDocument(activity, executionSequence, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest)
                return;

            // reset the save error parameter
            if (!String.IsNullOrEmpty(save_error_to))
                Extension.SetVariable(save_error_to, "");

            // Same culture handling as in the blank-page check: en-US while margins are parsed and
            // rectangle strings are built, restored at every exit.
            CultureInfo currCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            // set the save success to true right away (failure sets it to false)
            if (!String.IsNullOrEmpty(save_success_to))
                Extension.SetVariable(save_success_to, "true");

            // A margin that is empty or not a number becomes -1, which the next test treats as a
            // parameter error. Because -1 is the marker, an entered value of -1 is refused as
            // well.
            double left = 0;
            if (!Double.TryParse(margin_left, out left))
                left = -1;
            double right = 0;
            if (!Double.TryParse(margin_right, out right))
                right = -1;
            double top = 0;
            if (!Double.TryParse(margin_top, out top))
                top = -1;
            double bottom = 0;
            if (!Double.TryParse(margin_bottom, out bottom))
                bottom = -1;

            // One missing margin is enough to stop the check. No document has been opened yet, so
            // only the culture needs restoring before the return.
            if (bottom == -1 || left == -1 || right == -1 || top == -1 )
            {
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "", I18N.AddWrapperWithDefault("i18n_txt_margin_parameter_error", "Incorrect margin values"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());
                return;
            }

            // use an already opened document if one was passed in
            PDFEx pdfEx;
            // Same ownership rule as above: only a document loaded here is closed at the end.
            bool closePDF = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
               pdfEx = pdfium_TryLoadPDF(file, modParams, true, false);
               closePDF = true;
            }
            else
                pdfEx = modParams[P_PDFEX].Value as PDFEx;

            // the document could not be opened
            if (pdfEx.PdfiumDoc == null)
            {
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);

                // set the save error parameter
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");

                // Restored here because this return skips the restore after the page loop.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());
                return;
            }

            // create a XML document containing general data about this document processing
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("root"));

            // iterate over the pages
            try
            {
                // Page selection follows the same rules as the blank-page check: empty or "*"
                // means all pages, and entries are matched as exact strings.
                List<String> pageCollection = new List<String>();

                if (!pages.Equals("*") && !String.IsNullOrEmpty(pages)) {
                    String[] arrPages = pages.Split(new char[] { ',' });
                    pageCollection.AddRange(arrPages);
                }

                // check the page collection for first and last and replace with the actual numbers 
                pageCollection = ResolvePages(pageCollection);

                // check if the last page should also be added
                if (pages.ToLower().Contains("last")) {
                    pageCollection.Add(pdfEx.PdfiumDoc.Pages.Count.ToString());
                }

                // convert from MM to internal units
                top = MMToUnits(top);
                // Margins are converted with MMToUnits so they can be combined with the page Width
                // and Height in the strip rectangles.
                left = MMToUnits(left);
                right = MMToUnits(right);
                bottom = MMToUnits(bottom);

                Dictionary<int, string> parseErrorList = new Dictionary<int, string>();

                int progressReportIndict = 0;
                int progressIndex = 0;
                foreach (PdfPage pdfPage in pdfEx.PdfiumDoc.Pages)
                {
                    progressReportIndict++;
                    progressIndex++;

                    if (progressReportIndict == 100 && !(activity is null))
                    {
                        progressReportIndict = 0;
                        activity.ReportProgress(Path.GetFileName(pdfEx.File) + " (" + progressIndex.ToString() + "/" + pdfEx.PdfiumDoc.Pages.Count.ToString() + ")", -1, -1);
                    }

                    // One-based page number for selection and output.
                    int pageIndex = pdfPage.PageIndex + 1;

                    if (pageCollection.Count > 0 && !pageCollection.Contains( pageIndex.ToString() ))
                       continue;

                    // newPage and node give each page at most one element: the first strip with
                    // content creates it, and later strips add their attributes to the same node.
                    bool newPage = false;
                    XmlNode node = null;
                    string rectVal;
                    System.Windows.Rect rect;

                    // x left, y top, width, height
                    rectVal = "0,0" + "," + left.ToString() + "," + pdfPage.Height.ToString();
                    // The left strip runs from the top-left corner down the full page height, with
                    // the left margin as its width; left 20 on an 800-unit-tall page gives
                    // 0,0,20,800.
                    rect = System.Windows.Rect.Parse(rectVal);
                    if (!IsEmptyRegion(pdfPage, rect, ignore_images))
                    {
                        if (!newPage)
                        {
                            node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                            newPage = true;
                        }
                        node.Attributes.Append(XmlHelper.Attr(document, "margin_left", "false"));
                    }

                    // x left, y top, width, height
                    rectVal = "0,0" + "," + pdfPage.Width.ToString() + "," + top.ToString();
                    // The top strip spans the full page width, with the top margin as its height.
                    rect = System.Windows.Rect.Parse(rectVal);
                    if (!IsEmptyRegion(pdfPage, rect, ignore_images))
                    {
                        if (!newPage)
                        {
                            node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                            newPage = true;
                        }
                        node.Attributes.Append(XmlHelper.Attr(document, "margin_top", "false"));
                    }

                    // x left, y top, width, height
                    rectVal = (pdfPage.Width - right).ToString() + "," + "0" + "," + right.ToString() + "," + pdfPage.Height.ToString();
                    // The right strip starts at Width minus right, so a 600-wide page with right
                    // 30 gives 570,0,30,height, ending exactly at the page edge.
                    rect = System.Windows.Rect.Parse(rectVal);
                    if (!IsEmptyRegion(pdfPage, rect, ignore_images))
                    {
                        if (!newPage)
                        {
                            node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                            newPage = true;
                        }
                        node.Attributes.Append(XmlHelper.Attr(document, "margin_right", "false"));
                    }

                    // x left, y top, width, height
                    rectVal = "0" + "," + (pdfPage.Height-bottom).ToString()+ "," + pdfPage.Width + "," + bottom.ToString();
                    // The bottom strip starts at Height minus bottom and spans the full width;
                    // pdfPage.Width is concatenated directly, which formats it the same way as
                    // ToString under the current culture.
                    rect = System.Windows.Rect.Parse(rectVal);
                    if (!IsEmptyRegion(pdfPage, rect, ignore_images))
                    {
                        if (!newPage)
                        {
                            node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                            newPage = true;
                        }
                        node.Attributes.Append(XmlHelper.Attr(document, "margin_bottom", "false"));
                    }

                    // Each page is released after its four strip tests.
                    pdfPage.Dispose();
                }
            }
            catch (Exception exc)
            {
                // An exception on one page, such as a Rect refused for a negative size given by a
                // negative margin, ends the loop for all remaining pages; elements already added
                // stay in the XML.
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error processing: " + file, exc);
            }

            // The culture is restored on both the normal and the exception path.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());

            // reset the document
            try
            {
                // Only a document opened by this method is closed, and close errors are swallowed
                // so output still happens.
                if (closePDF)
                    pdfEx.Close(modParams);
            }
            catch
            {
            }

            // save the document
            if (!String.IsNullOrEmpty(save_file))
            {
                try
                {
                    // A failed save goes to HandleError without stopping the steps below.
                    document.Save(save_file);
                }
                catch (Exception exc)
                {
                    Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error saving text to : " + save_file, exc);
                }
            }

            // save into result variable
            if (!String.IsNullOrEmpty(save_var))
            {
                // Same two-variable scheme: save_var names the variable that holds the XML text.
                Extension.SetVariable(save_var, save_var+"_");
                Extension.SetVariable(save_var + "_", document.OuterXml);
            }

            // report results to report activity
            if (show_report)
            {
                string summary = ""; 
                List<String> oldMarginArray = new List<String>();
                string oldMargins = "";
                string summaryMargin = "";
                
                // The XPath selects every page element that has at least one margin attribute, in
                // page order.
                XmlNodeList list = document.SelectNodes("//page[@margin_top or @margin_left or @margin_right or @margin_bottom]");
                foreach (System.Xml.XmlNode node in list)
                {
                    // The label starts as " (", so a length of 2 means nothing has been added yet
                    // and the first name goes in without a leading comma. A page with content in
                    // the left and bottom strips gives " (left, bottom)".
                    string margin = " (";
                    if (node.Attributes["margin_left"] != null)
                        margin += (margin.Length == 2 ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_left", "left");
                    if (node.Attributes["margin_top"] != null)
                        margin += (margin.Length == 2 ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_ltop", "top");
                    if (node.Attributes["margin_right"] != null)
                        margin += (margin.Length == 2 ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_right", "right");
                    if (node.Attributes["margin_bottom"] != null)
                        margin += (margin.Length == 2 ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_bottom", "bottom");
                    margin += ")";
                    // These replacements only remove a comma before the closing bracket and leave
                    // a well-formed label unchanged.
                    margin = margin.Replace(",)", ")");
                    margin = margin.Replace(", )", ")");

                    // Consecutive pages with the same label form a group. When the label changes,
                    // the collected pages are condensed with OptimizeSummary and written as their
                    // range text, a space and the old label, followed by "; ", and the list starts
                    // over. The first page skips this because oldMargins is still empty.
                    if (!margin.Equals(oldMargins) && !String.IsNullOrEmpty(oldMargins))
                    {
                        summary = "";
                        oldMarginArray = OptimizeSummary(oldMarginArray);
                        foreach (string d in oldMarginArray)
                        {
                            summary += d.Equals("-1") ? (!summary.EndsWith("-") ? "-" : "") : d + ", ";
                        }
                        if (summary.EndsWith(", "))
                            summary = summary.Remove(summary.Length - 2);

                        summary = summary.Replace(",-", "-");
                        summary = summary.Replace(", -", "-");
                        summaryMargin = summaryMargin + summary + " " + oldMargins + "; ";
                        oldMarginArray.Clear();
                    }
                    oldMargins = margin;
                    // The current page is added after any flush, so it starts the new group when
                    // its label differs from the previous one.
                    oldMarginArray.Add(node.Attributes["number"].Value);
                }
                // After the loop the last open group is flushed in the same way, but without a
                // trailing "; ". With pages 1 and 2 labelled " (left)" and page 5 labelled "
                // (top)", summaryMargin holds the range for 1 and 2 with the left label, then ";
                // ", then 5 with the top label.
                summary = "";
                oldMarginArray = OptimizeSummary(oldMarginArray);
                foreach (string d in oldMarginArray)
                {
                    summary += d.Equals("-1") ? (!summary.EndsWith("-") ? "-" : "") : d + ", ";
                }
                if (summary.EndsWith(", "))
                    summary = summary.Remove(summary.Length - 2);

                summary = summary.Replace(",-", "-");
                summary = summary.Replace(", -", "-");
                
                summaryMargin = summaryMargin + summary + " " + oldMargins;

                // With no flagged pages, both the range text and the label are empty, so
                // summaryMargin is a single space and the Trim test keeps the finding from being
                // raised.
                if (!String.IsNullOrEmpty(summaryMargin.Trim()))
                    Extension.Finding(activity, executionSequence, I18N.AddWrapperWithDefault("i18n_txt_margin_error", "Incorrect Page Margins"), false, new string[] { file, summaryMargin });
            }
        }

        /// <summary>
        /// Collects text runs whose font size, as returned by CheckFontSize, is above 0 and below
        /// min_font_size; min_text_length is handed to CheckFontSize as scan_size and defaults to 5
        /// when it does not parse. Pages with hits are gathered for a summary finding. Text
        /// elements with their font size are built into the XML only when a result file, a result
        /// variable or include_details asks for them.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{3B9E26F1-22BB-4E4C-A07D-30D95B381F66}", Category = "PDFIUM", Subject = "Pages", Check = "Find pages with small fonts", Parameters = "pdf,ignore_file_list,pages,show_ignored,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,min_font_size,min_text_length,include_details", LicKey = "PDF")]
        public void pdfium_FindPagesWithSmallFonts(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // get local action parameter values
            int executionSequence = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[executionSequence].ActionParameters;

            string     file             = Extension.GetParamResolved  (P_PDF,                actionParams, modParams, false);
            string     ignoreFileList   = Extension.GetParam          (P_IGNORE_FILE_LIST,    actionParams, modParams);
            string     pages            = Extension.GetParamResolved  ("pages",              actionParams, modParams, false, "");
            bool       showIgnored      = Misc.BoolFromString(Extension.GetParam          ("show_ignored",        actionParams, modParams, "false"));
            string     save_var         = Extension.GetParam          ("save_result_to_var",  actionParams, modParams, "");
            string     save_file        = Extension.GetParamResolved  ("save_result_to_file", actionParams, modParams, false, "");
            bool       show_report      = Misc.BoolFromString(Extension.GetParam          ("show_in_report",      actionParams, modParams, "false"));
            string     save_error_to    = Extension.GetParamResolved  ("save_error_to",      actionParams, modParams, false, "");
            string     save_success_to  = Extension.GetParamResolved  ("save_success_to",    actionParams, modParams, false, "");
            bool       report_error     = Misc.BoolFromString(Extension.GetParamResolved  ("report_error",        actionParams, modParams, false, "false"));

            string     min_font_size    = Extension.GetParamResolved  ("min_font_size",      actionParams, modParams, false, "");
            string     min_text_length  = Extension.GetParamResolved  ("min_text_length",    actionParams, modParams, false, "");
            bool       include_details  = Misc.BoolFromString(Extension.GetParamResolved  ("include_details",    actionParams, modParams, false, "false"));

            // not an error condition
            if (pdfium_IgnoreThisDocument(activity, executionSequence, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest)
                return;

            CultureInfo currCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture= new CultureInfo("en-US");

            // reset the save error parameter
            if (!String.IsNullOrEmpty(save_error_to))
                Extension.SetVariable(save_error_to, "");

            // Both values start at -1. When min_font_size is empty they stay there, and the test
            // below ends the check; a non-numeric min_font_size ends it the same way. Parsing
            // accepts integers only, so "7.5" is refused.
            int scan_size = -1;
            int limit = -1;
            if (!String.IsNullOrEmpty(min_font_size))
            {
                if (!Int32.TryParse(min_text_length, out scan_size))
                    scan_size = 5;
                if (!Int32.TryParse(min_font_size, out limit))
                    limit = -1;
            }

            if (limit == -1)
            {
                // The culture is restored before this return, and the success variable has not
                // been set at this point.
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "", I18N.AddWrapperWithDefault("i18n_txt_font_size_parameter_error", "Font size value missing or invalid"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());
                return;
            }

            // set the save success to true right away (failure sets it to false)
            if (!String.IsNullOrEmpty(save_success_to))
                Extension.SetVariable(save_success_to, "true");

            // use an already opened document if one was passed in
            PDFEx pdfEx;
            // Same ownership rule: a PDFEx passed in under P_PDFEX stays open for the caller.
            bool closePDF = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
               pdfEx = pdfium_TryLoadPDF(file, modParams, true, false);
               closePDF = true;
            }
            else
                pdfEx = modParams[P_PDFEX].Value as PDFEx;

            // the document could not be opened
            if (pdfEx.PdfiumDoc == null)
            {
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);

                // set the save error parameter
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");

                Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());
                return;
            }

            // create a XML document containing general data about this document processing
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("root"));
            // numPagesArray is declared outside the try so the report below can still read the
            // pages gathered before any exception.
            List<String> numPagesArray = new List<String>();

            // iterate over the pages
            try
            {
                // Page selection follows the same rules as the other two checks.
                List<String> pageCollection = new List<String>();

                if (!pages.Equals("*") && !String.IsNullOrEmpty(pages)) {
                    String[] arrPages = pages.Split(new char[] { ',' });
                    pageCollection.AddRange(arrPages);
                }

                // check the page collection for first and last and replace with the actual numbers 
                pageCollection = ResolvePages(pageCollection);

                // check if the last page should also be added
                if (pages.ToLower().Contains("last")) {
                    pageCollection.Add(pdfEx.PdfiumDoc.Pages.Count.ToString());
                }

                Dictionary<int, string> parseErrorList = new Dictionary<int, string>();

                int progressReportIndict = 0;
                int progressIndex = 0;
                foreach (PdfPage pdfPage in pdfEx.PdfiumDoc.Pages)
                {
                    progressReportIndict++;
                    progressIndex++;

                    if (progressReportIndict == 100 && !(activity is null))
                    {
                        progressReportIndict = 0;
                        activity.ReportProgress(Path.GetFileName(pdfEx.File) + " (" + progressIndex.ToString() + "/" + pdfEx.PdfiumDoc.Pages.Count.ToString() + ")", -1, -1);
                    }

                    int pageIndex = pdfPage.PageIndex + 1;

                    if (pageCollection.Count > 0 && !pageCollection.Contains( pageIndex.ToString() ))
                       continue;

                    // The same one-element-per-page pattern as in the margin check.
                    bool newPage = false;
                    XmlNode node = null;
                    // CheckFontSize receives the page, the limit and scan_size, and returns pairs
                    // of font size and text, which are filtered again here.
                    List<Tuple<float, string>> text = CheckFontSize(pdfPage, limit, scan_size);
                    foreach(Tuple<float, string> txtsize in text)
                    {
                        // Both bounds are strict: with limit 8, a size of 6.5 counts, while 8 and
                        // 0 do not.
                        if (txtsize.Item1 < limit && txtsize.Item1 > 0)
                        {
                            // Each page number is added once, in page order, even when the page
                            // has many small runs.
                            if (!numPagesArray.Contains(pageIndex.ToString()))
                                numPagesArray.Add(pageIndex.ToString());
                            // When only show_in_report is set, no text elements are built, so the
                            // XML stays an empty root and the summary comes from numPagesArray
                            // alone.
                            if ((!String.IsNullOrEmpty(save_file) || !String.IsNullOrEmpty(save_var)) || include_details)
                            { 
                                if (!newPage)
                                {
                                    node = document.DocumentElement.AppendChild(XmlHelper.Child(document, "page", "", XmlHelper.Attr(document, "number", pageIndex.ToString())));
                                    newPage = true;
                                }
                                // The text passes through MakeStringXmlCompliant with " " as its
                                // second argument before becoming element content, and font_size
                                // is written with a '.' decimal point because the culture is still
                                // en-US.
                                node.AppendChild(XmlHelper.Child(document, "text", MakeStringXmlCompliant(txtsize.Item2, " "), XmlHelper.Attr(document, "font_size", txtsize.Item1.ToString())));
                            }
                        }
                    }

                    // Each page is released after its runs are checked.
                    pdfPage.Dispose();
                }
            }
            catch (Exception exc)
            {
                // An exception ends the loop; pages and elements gathered so far are kept for
                // output.
                Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error processing: " + file, exc);
            }

            // The culture is restored on both the normal and the exception path.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(currCulture.ToString());

            //reset the document
            try
            {
                // Only a document opened here is closed, and close errors are swallowed.
                if (closePDF)
                    pdfEx.Close(modParams);
            }
            catch
            {
            }

            // save the document
            if (!String.IsNullOrEmpty(save_file))
            {
                try
                {
                    // A failed save goes to HandleError without stopping the variable and report
                    // steps.
                    document.Save(save_file);
                }
                catch (Exception exc)
                {
                    Extension.HandleError(activity, executionSequence, save_success_to, save_error_to, report_error, "Error saving text to : " + save_file, exc);
                }
            }

            // save into result variable
            if (!String.IsNullOrEmpty(save_var))
            {
                // Same two-variable scheme: save_var names the variable holding the XML text.
                Extension.SetVariable(save_var, save_var+"_");
                Extension.SetVariable(save_var + "_", document.OuterXml);
            }

            // report each error to report activity
            if (include_details)
            {
                // include_details takes precedence over show_in_report: each text element becomes
                // its own finding with the page number, its font size and its text, and no page
                // summary is raised.
                XmlNodeList list = document.SelectNodes("//page");
                foreach (System.Xml.XmlNode node in list)
                {
                    XmlNodeList list2 = node.SelectNodes("text");
                    foreach (System.Xml.XmlNode node2 in list2)
                        Extension.Finding(activity, executionSequence, I18N.AddWrapperWithDefault("i18n_txt_font_size_error", "Font size smaller than ") + min_font_size, false, new string[] { node.Attributes["number"].Value, node2.Attributes["font_size"].Value, node2.InnerText });
                }
            }
            // report results to report activity
            else if (show_report)
            {
                if (numPagesArray.Count > 0)
                {
                    // Page numbers are condensed with OptimizeSummary and joined as in the
                    // blank-page summary, with "-1" entries becoming range dashes.
                    numPagesArray = OptimizeSummary(numPagesArray);

                    string summaryNumPages = "";
                    foreach (string d in numPagesArray)
                    {
                        summaryNumPages += d.Equals("-1") ? (!summaryNumPages.EndsWith("-") ? "-" : "") : d + ", ";
                    }
                    if (summaryNumPages.EndsWith(", "))
                        summaryNumPages = summaryNumPages.Remove(summaryNumPages.Length - 2);
                    summaryNumPages = summaryNumPages.Replace(",-", "-");
                    summaryNumPages = summaryNumPages.Replace(", -", "-");

                    // The finding title ends with min_font_size exactly as entered, and the
                    // details are the file name and the page summary.
                    Extension.Finding(activity, executionSequence, I18N.AddWrapperWithDefault("i18n_txt_font_size_error", "Pages with Font size smaller than ") + min_font_size, false, new string[] { file, summaryNumPages });
                }
            }
        }
    }
}
