/*
 * Checks whether one PDF is an AcroForm using Common.IsAcroForm, and writes True or False to a
 * result variable along with a separate success flag. Execute resets both variables to False
 * before the ignore check, so an ignored document leaves them False. It then loads the document
 * through the shared context and disposes it after the check. Load and check failures go to
 * HandleError, which reports them when report_errors or report_error is true.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

public class IsAcroFormAction : PdfiumAction, IWorkflowExtensionAction
{
	public IEnumerable<string> Parameters { get; } = new HashSet<string>()
	{
		"pdf",
		"ignore_file_list",
		"show_ignored",
		"save_result_to",
		"save_success_to",
		"report_errors",
		"save_errors_to",
		"without_fields",
	};
	public IsAcroFormAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<IsAcroFormAction> logger)
		: base(engine, backboneManager, context, logger)
	{
	}
	public virtual string Id
	{
		get { return ActionIds.IsAcroForm.ToString(); }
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
			return "Misc";
		}
	}
	public string Name
	{
		get
		{
			return "Check if document is AcroForm";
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
		string pdfFile = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
		// without_fields is passed unchanged to Common.IsAcroForm.
		bool withoutFields = _engine.BoolFromString(parameters.GetParameterResolved("without_fields", false, "false"));
		string ignoreFilesFile = parameters.GetParameter("ignore_file_list");
		bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
		string variable = parameters.GetParameterResolved("save_result_to", false).Trim();
		string successVariable = parameters.GetParameterResolved("save_success_to", false).Trim();
		string errorVariable = parameters.GetParameterResolved("save_errors_to", false).Trim();
		// Either spelling, report_errors or report_error, turns reporting on.
		bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_errors",false,"false")) || _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
		if(!String.IsNullOrEmpty(variable)){
			_engine.SetVariable<string>(variable, bool.FalseString);
		}
		if(!String.IsNullOrEmpty(successVariable)){
			_engine.SetVariable<string>(successVariable, bool.FalseString);
		}
		if(_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFilesFile, showIgnored, _logger, true)){
			return;
		}
		PdfDocument doc;
		try
		{
			doc = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
		}
		catch (Exception exc)
		{
			_logger.LogError(exc, exc.Message);
			if (!Common.PdfFileNotFound(exc, pdfFile)){
				_engine.HandleError(action, successVariable, errorVariable, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
			}
			// After any load failure, including a missing file, the error variable gets this fixed
			// text.
			if(!String.IsNullOrEmpty(errorVariable)){
				_engine.SetVariable<string>(errorVariable, "Could not open document");
			}
			return;
		}
		using (var document = doc)
		{
			try
			{
				// The result is only ever set to True; a document that is not a form keeps the
				// False written at the start.
				if(!String.IsNullOrEmpty(variable) && Common.IsAcroForm(document, withoutFields)){
					_engine.SetVariable<string>(variable, bool.TrueString);
				}
				if(!String.IsNullOrEmpty(successVariable)){
					_engine.SetVariable<string>(successVariable, bool.TrueString);
				}
			}
			catch (Exception exc)
			{
				// If IsAcroForm throws, success stays False and the exception goes to HandleError
				// with the corrupted-or-invalid message.
				_engine.HandleError(action, successVariable, errorVariable, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), exc);
			}
		}
	}
}
