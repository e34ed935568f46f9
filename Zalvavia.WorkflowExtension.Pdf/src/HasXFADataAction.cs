/*
 * Reports whether one PDF contains XFA data. It writes "true" or "false" to a result variable, and
 * True to a success variable once the check has run. Execute skips ignored documents, resets both
 * variables to False, loads the document through the shared context, and disposes it after the
 * HasXFA call.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

public class HasXFADataAction : PdfiumAction, IWorkflowExtensionAction
{
	public IEnumerable<string> Parameters { get; } = new HashSet<string>()
	{
		"pdf",
		"ignore_file_list",
		"show_ignored",
		"save_success_to",
		"save_result_to",
	};
	public HasXFADataAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<HasXFADataAction> logger)
		: base(engine, backboneManager, context, logger)
	{
	}
	public virtual string Id
	{
		get { return ActionIds.HasXFAData.ToString(); }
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
			return "Checks if a document contains XFA data";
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
		string ignoreFilesFile = parameters.GetParameter("ignore_file_list");
		bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
		string variable = parameters.GetParameterResolved("save_result_to", false).Trim();
		string successVariable = parameters.GetParameterResolved("save_success_to", false).Trim();
		if(_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFilesFile, showIgnored, _logger, true)){
			return;
		}
		if (!string.IsNullOrEmpty(variable))
		{
			// Both variables start as False, so an unloadable document or a failing check leaves
			// them False.
			_engine.SetVariable<string>(variable, bool.FalseString );
		}
		if (!string.IsNullOrEmpty(successVariable))
		{
			_engine.SetVariable<string>(successVariable, bool.FalseString );
		}

		PdfDocument doc;
		try
		{
			doc = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
		}
		catch (Exception exc)
		{
			_logger.LogError(exc, exc.Message);
			// Load errors go to HandleError with no error variable and reporting off; a missing
			// file is only logged.
			if (!Common.PdfFileNotFound(exc, pdfFile)){
				_engine.HandleError(action, successVariable, string.Empty, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
			}
			return;
		}
		using (var theDoc = doc)
		{
			try
			{
				if(!string.IsNullOrEmpty(variable)){
					// The result is written in lower case ("true" or "false"), while the success
					// variable uses bool.TrueString ("True").
					_engine.SetVariable<string>(variable, theDoc.HasXFA() ? "true" : "false");
				}
				if(!string.IsNullOrEmpty(successVariable)){
					// Success is assigned after HasXFA, so if HasXFA throws, both variables keep
					// False and only the log records the problem.
					_engine.SetVariable<string>(successVariable, bool.TrueString);
				}
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, "Could not check for XFA data in document {0}", pdfFile);
			}
		}
	}
}
