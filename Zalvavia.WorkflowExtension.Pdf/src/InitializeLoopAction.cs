/*
 * Validates one PDF at the start of a per-document loop and tells the loop to stop for that file
 * by setting INIT_ABORT in the module parameters. Execute resets its outputs, loads the ignore
 * list on the first implementation only, and skips files that earlier validation results mark as
 * valid. It then applies the ignore list and opens the document to run header, cross-reference,
 * page, content-stream and trailer checks. Any failure, including an exception, marks the file
 * corrupt in the shared context, adds a finding and sets INIT_ABORT. A good file is opened in the
 * context, and its page count is added to r_pdf_total_pages.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

public class InitializeLoopAction : PdfiumAction, IWorkflowExtensionAction
{
	public IEnumerable<string> Parameters { get; } = new HashSet<string>()
	{
		"pdf",
		"ignore_file_list",
		"fast_skipping_mode",
		"show_ignored",
		"hide_findings",
		"save_result_to",
		"report_text",
		"save_docs_with_yapp_errors_to",
		"save_trailer_error_to",
	};
	public InitializeLoopAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<InitializeLoopAction> logger)
		: base(engine, backboneManager, context, logger)
	{
	}
	public virtual string Id
	{
		get { return ActionIds.InitializeLoop.ToString(); }
	}
	public virtual string Category
	{
		get
		{
			return "PDFIUM";
		}
	}
	public string Subject
	{
		get
		{
			return "Initialization";
		}
	}
	public string Name
	{
		get
		{
			return "PDF loading with loop";
		}
	}
	public string LicenseKey
	{
		get
		{
			return "PDF";
		}
	}
	public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		int index = parameters.GetImplementationIndex();
		string pdfFile = parameters.GetParameterResolvedEx("pdf", false, string.Empty);
		string ignoreFilesFile = parameters.GetParameter("ignore_file_list", string.Empty);
		bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
		bool skipPageCheck = _engine.BoolFromString(parameters.GetParameter("skip_page_check", "false"));
		bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
		string variable = parameters.GetParameterResolved("save_result_to", false).Trim();
		string successVariable = parameters.GetParameterResolved("save_success_to", false).Trim();
		string reportText = parameters.GetParameterResolved("report_text", false).Trim();
		// xfa_corruption holds pipe-separated texts that are passed to CheckCorruptedPages as
		// excludedPages; an empty value falls back to the default below.
		string xfaErrorMessage = parameters.GetParameterResolved("xfa_corruption", false,
			"Please wait...|viewer may not be able to display this type of document");
		string trailerErrorVariable = parameters.GetParameterResolved("save_trailer_error_to", false).Trim();
		if (string.IsNullOrEmpty(xfaErrorMessage)){
			xfaErrorMessage = "Please wait...|viewer may not be able to display this type of document";
		}
		if (!string.IsNullOrEmpty(variable)){
			_engine.SetVariable<string>(variable, string.Empty);
		}
		if (!string.IsNullOrEmpty(successVariable)){
			// Success starts as "true", and nothing later in this method changes it.
			_engine.SetVariable<string>(successVariable, "true");
		}
		if (!string.IsNullOrEmpty(trailerErrorVariable)){
			_engine.SetVariable<string>(trailerErrorVariable, String.Empty);
		}
		// The ignore list is set only when index is 0, so later implementations reuse the list
		// stored in the context.
		if (!string.IsNullOrEmpty(ignoreFilesFile) && index==0)
		{
			_context.SetIgnoreList(ignoreFilesFile);
			if (showIgnored){
			_engine.Reporting.UpdateInfo(action.Activity.Guid, _engine.Localization.Get("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), [string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFilesFile)]);
			}
			if (showIgnored)
			{
				_engine.Reporting.UpdateInfo(action.Activity.Guid, _engine.Localization.Get("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), [
					string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFilesFile),
						string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files"), _context.GetIgnoredFileCount("INIT").ToString()),
					]);
			}
		}
		// The previous-result check runs only when pdf is among the module parameters. INIT_ABORT
		// is removed first so that a flag from an earlier document does not carry over.
		if(parameters.ModParams.Names.Contains("pdf")){
			if(parameters.ModParams.Names.Contains("INIT_ABORT")){
				parameters.ModParams.Remove("INIT_ABORT");
			}
			try
			{
				// The cache key is the path plus "/PDF" and the value is the file's last write
				// time in sortable "s" format. If the earlier results say the file is valid, the
				// loop aborts without rechecking it.
				_engine.Reporting.OutBaselineOptimizationCache("overwrite", $"{pdfFile}/PDF",new System.IO.FileInfo(pdfFile).LastWriteTime.ToString("s"));
				bool valid = _engine.Reporting.CheckPreviousPdfValidationResults(pdfFile, action);
				if(valid){
					parameters.ModParams.Set("INIT_ABORT", true);
					return;
				}
			}
			catch (Exception exc)
			{
				// Any exception here is only logged, and the file then goes through full
				// validation.
				_logger.LogError(exc, "Error in InitializeLoop - BOV preparation. File cannot be skipped.");
			}
		}
		// Ignored files increase the INIT counter and return without setting INIT_ABORT or
		// recording corrupt-file info.
		if(_context.IgnoreThisDocumentEx(action, index, true, pdfFile, ignoreFilesFile, false, showIgnored, _logger, true)){
			_context.IncrementIgnoredFileCount("INIT");
			if (showIgnored){
				_engine.Reporting.UpdateInfo(action.Activity.Guid, _engine.Localization.Get("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), [
					string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFilesFile),
						string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files"), _context.GetIgnoredFileCount("INIT").ToString()),
					]);
			}
			_logger.LogInformation("Rule {0} - Ignored file: {1}", action.Activity.Name, pdfFile);
			return;
		}
		bool isPdfiumFallbackApplicable = false;
		// With the default message, this gives two entries: "Please wait..." and "viewer may not
		// be able to display this type of document".
		string[] excludedPages = xfaErrorMessage.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		bool hasCriticalError = false;
		// -1 means "no specific page" and "no page count yet". If loading throws, pageCount stays
		// -1 and is recorded as null below.
		int criticalPage = -1;
		int pageCount = -1;
		try
		{
			using (var document = _context.LoadPdfFile(_compatMode, pdfFile, null, null))
			{
				if (_compatMode == CompatMode.Yapp)
				{
					// The fallback flag is used only to name the backend in the log after a
					// successful open.
					isPdfiumFallbackApplicable = _context.PdfiumFallbackApplicable(document, false);
				}
				// Header and cross-reference problems are critical even for encrypted documents.
				// The page, content-stream and trailer checks run only for unencrypted ones.
				hasCriticalError = !Common.HasValidCrossReferenceTableEx(_engine, _logger, document)
				                || !PdfiumLib.CheckPdfHeader(pdfFile, false);
				pageCount = document.GetPageCount();
				if (!document.IsEncrypted())
				{
					hasCriticalError |= pageCount == 0;
					if (!skipPageCheck)
					{
						// A failed CheckCorruptedPages and a reported page index both count as
						// critical; criticalPage is zero-based.
						hasCriticalError |= !Common.CheckCorruptedPages(document, excludedPages, out criticalPage)
						                  || criticalPage >= 0;
					}
					// The content-stream scan runs only when the r_pdf_content_stream_analysis
					// variable is true. It stops at the first page with unresolved XObject
					// resources and disposes each page after use.
					if (!hasCriticalError && _engine.GetVariable<bool>("r_pdf_content_stream_analysis", false))
					{
						for (int i = 0; i < pageCount; i++)
						{
							using (var page = document.LoadPage(i))
							{
								if (page.GetUnresolvedResourceCount("XObject") > 0)
								{
									criticalPage = i;
									hasCriticalError = true;
									break;
								}
							}
						}
					}
					if (!hasCriticalError)
					{
						// The trailer check runs last and only when nothing else failed. The
						// variable gets "Missing startxref" when that flag is set, and "Missing
						// %%EOF" otherwise.
						hasCriticalError = !PdfiumLib.CheckPdfTrailer(pdfFile, out var missingStartxref, out var missingEOF);
						if (hasCriticalError)
						{
							_logger.LogError("Unexpected characters after the trailer (pdfium): {0}", pdfFile);
							if (!string.IsNullOrEmpty(trailerErrorVariable))
							{
								_engine.SetVariable<string>(trailerErrorVariable, missingStartxref ? "Missing startxref" : "Missing %%EOF");
							}
						}
					}
				}
			}
		}
		catch (Exception)
		{
			// Any exception, whether from loading or from a check, counts as corruption;
			// criticalPage keeps whatever value it had.
			hasCriticalError = true;
		}
		// Every file that reaches this point is recorded, good or bad, with its page count when
		// one was read.
		_context.AddCorruptFileInfo(pdfFile, hasCriticalError, (pageCount<0)?null:pageCount);
		if (hasCriticalError)
		{
			// Findings show pages one-based, so criticalPage 2 appears as page 3. A non-empty
			// report_text replaces the file and page details.
			if(!hideFindings && string.IsNullOrEmpty(reportText)){
				if (criticalPage >= 0){
					_engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, [pdfFile + _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", (criticalPage + 1).ToString())]);
				}
				else{
					_engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, [pdfFile]);
				}
			}
			if(!hideFindings && !string.IsNullOrEmpty(reportText)){
				_engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, [reportText]);
			}
			if (!string.IsNullOrEmpty(variable))
			{
				// For example, criticalPage 4 gives "corrupted:5", and no page gives just
				// "corrupted".
				_engine.SetVariable<string>(variable, "corrupted" + (criticalPage >= 0 ? ":" + (criticalPage + 1).ToString() : string.Empty));
			}
			parameters.ModParams.Set("INIT_ABORT", true);
			return;
		}

		// OpenFile's result only decides whether the open is logged; the logged backend is
		// "pdfium", "yapp" or "yapp/pdfium fallback".
		if (_context.OpenFile(pdfFile))
		{
			string name = _compatMode switch
			{
				CompatMode.Pdfium => "pdfium",
				CompatMode.Yapp => isPdfiumFallbackApplicable ? "yapp/pdfium fallback" : "yapp",
				_ => "",
			};
			_logger.LogInformation("Opened : {0};{1}", pdfFile, name);
		}

		if (pageCount > 0)
		{
			// Page totals add up across documents, with 0 passed as the default; encrypted
			// documents with pages are counted too.
			_engine.ReplaceVariable<long>("r_pdf_total_pages", (long oldCount) => oldCount + pageCount, 0);
		}

	}
}
