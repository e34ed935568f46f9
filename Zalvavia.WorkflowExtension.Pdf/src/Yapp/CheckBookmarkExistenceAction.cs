/*
 * Checks that a PDF long enough to need navigation has bookmarks, and that at least one of them
 * points inside the document, using the Yapp bookmark reader. Parameters are resolved first, and
 * the document is skipped if it is on the ignore list; otherwise it is loaded through the shared
 * context in the Yapp compat mode. When the context reports that the PDFium fallback applies, the
 * document is closed and the base class's Execute runs instead. Otherwise the page count and the
 * bookmark list decide which of two findings, if any, is written and what text goes to the result
 * variable.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class CheckBookmarkExistenceAction : Pdf.CheckBookmarkExistenceAction
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;
        public CheckBookmarkExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckBookmarkExistenceAction> logger) : base(engine, backboneManager, context, logger)
        { }
        public override string Id => ActionIds.CheckBookmarkExistence.ToString();
        public override string Category => "PDF";

        #region execution

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string strPDFFilePath = parameters.GetParameterResolvedEx("pdf");
            string strIgnoreFileList = parameters.GetParameter("ignore_file_list");
            string strPageOffset = parameters.GetParameterResolved("page_threshold");
            string strRequestedBookmarksMin = parameters.GetParameterResolved("bookmarks_min_count");
            bool bShowIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            bool bProcessAll = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
            string sCaseSensitive = parameters.GetParameterResolved("case_sensitive");
            bool bHideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            string sMetainformationTarget = parameters.GetParameterResolved("save_result_to", false).Trim();
            string sReportText = parameters.GetParameterResolved("report_text").Trim();
            string strSave_successTo = parameters.GetParameterResolved("save_success_to", false);
            string strSave_errorTo = parameters.GetParameterResolved("save_error_to", false);
            int intPageOffsetValue, intRequestedBookmarksMinValue;
            // The out variable of the bookmark minimum is borrowed as scratch space for parsing
            // page_threshold: for "25" the threshold becomes 25, and for empty or non-numeric text
            // it falls back to 10. The next line then overwrites the scratch value with
            // bookmarks_min_count, or with 0 if that text does not parse.
            intPageOffsetValue = int.TryParse(strPageOffset, out intRequestedBookmarksMinValue) ? intRequestedBookmarksMinValue : 10;
            int.TryParse(strRequestedBookmarksMin, out intRequestedBookmarksMinValue);
            // When the engine does not report IncludeEncryptedCompatible, encrypted documents are
            // always included and the include_encrypted parameter is not read.
            bool includeEncrypted = _engine.IncludeEncryptedCompatible() ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;

            //ignore disabled files
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, strPDFFilePath, strIgnoreFileList, bShowIgnored, _logger, true))
                return;

            //Load full PDF file
            PDFiumCore.PdfDocument pdfFile;
            try
            {
                pdfFile = _context.LoadPdfFile(_compatMode, strPDFFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // A missing file only logs the error, while any other load failure is also passed
                // to HandleError as an unreadable document. In both cases save_error_to is set and
                // the action ends without any bookmark finding.
                if (!Common.PdfFileNotFound(ex, strPDFFilePath))
                {
                    _engine.HandleError(action, strSave_successTo, strSave_errorTo, !bHideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), strPDFFilePath);
                }
                if (!string.IsNullOrEmpty(strSave_errorTo)) _engine.SetVariable(strSave_errorTo, "Could not open document");
                return;
            }
            // The document is disposed here because the using block below is skipped on this path.
            if (_context.PdfiumFallbackApplicable(pdfFile, false))
            {
                pdfFile.Dispose();
                base.Execute(action, parameters);
                return;
            }

            using (pdfFile)
            {
                //Find Bookmarks
                IEnumerable<LinkInfo> links = _context.YappGetBookmarks(strPDFFilePath, pdfFile, bProcessAll, sCaseSensitive,false,false, includeEncrypted,_logger);
                int? pageCount = pdfFile.GetPageCount();

                //If no bookmarks found, check number of pages
                if (!links.Any() && pageCount > intPageOffsetValue) //could not find a bookmark
                {
                    if (!string.IsNullOrEmpty(sMetainformationTarget)) _engine.SetVariable(sMetainformationTarget, "no bookmarks|" + pageCount);

                    // Without report_text the page count becomes the finding's text; with
                    // report_text, the custom text replaces it.
                    if (!bHideFindings && string.IsNullOrEmpty(sReportText)) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, string.Empty, false, strPDFFilePath, pageCount.ToString());
                    if (!bHideFindings && !string.IsNullOrEmpty(sReportText)) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, string.Empty, false, strPDFFilePath, sReportText);
                    return;
                }
                else if (links.Any() && pageCount > intPageOffsetValue && !links.Any(info => info.IsInternalLink))
                {
                    if (!string.IsNullOrEmpty(sMetainformationTarget)) _engine.SetVariable(sMetainformationTarget, "only external bookmarks");

                    if (!bHideFindings && string.IsNullOrEmpty(sReportText)) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, "Bookmarks exist, but all of them are external ones", true, strPDFFilePath, pageCount.ToString());
                    if (!bHideFindings && !string.IsNullOrEmpty(sReportText)) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, string.Empty, false, new[] { strPDFFilePath, sReportText });
                }
            }
        }

        #endregion
    }
}
