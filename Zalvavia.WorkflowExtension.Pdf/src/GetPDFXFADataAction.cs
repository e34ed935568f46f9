/*
 * Reads the XFA dataset XML from one PDF and passes it to workflow variables and, if asked, to a
 * file. Execute resolves its parameters and returns early when the shared context marks the
 * document as ignored. Otherwise it resets the result variables, loads the PDF through the context
 * in the inherited compatibility mode, and disposes the document after reading. The _engine,
 * _context, _logger and _compatMode members come from the base action. Success is reported only
 * when a non-empty dataset was read.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

public class GetPDFXFADataAction : PdfiumAction, IWorkflowExtensionAction
{
	/// <summary>
	/// Names of the parameters this action exposes to the engine; the HashSet keeps each name only
	/// once.
	/// </summary>
	public IEnumerable<string> Parameters { get; } = new HashSet<string>()
	{
		"pdf",
		"ignore_file_list",
		"show_ignored",
		"save_value_to_variable",
		"save_value_to_file",
		"save_success_to",
		"save_value_as_memory_xml",
	};
	public GetPDFXFADataAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPDFXFADataAction> logger)
		: base(engine, backboneManager, context, logger)
	{
	}
	public virtual string Id
	{
		get { return ActionIds.GetPDFXFAData.ToString(); }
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
			return "Retrieve XFA data (xml)";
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
		// A missing pdf parameter becomes an empty path instead of null, so the ignore check and
		// the loader always get a string.
		string pdfFile = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
		string ignoreFilesFile = parameters.GetParameter("ignore_file_list");
		bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
		// Trim means a value made only of spaces counts as no variable, and the IsNullOrEmpty
		// checks below skip it.
		string variable = parameters.GetParameterResolved("save_value_to_variable", false).Trim();
		string file = parameters.GetParameterResolved("save_value_to_file", false);
		string successVariable = parameters.GetParameterResolved("save_success_to", false).Trim();
		bool saveXfaToMemoryVariable = _engine.BoolFromString(parameters.GetParameterResolved("save_value_as_memory_xml", false, "false"));
		bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
		string errorVariable = parameters.GetParameterResolved("save_error_to", false);
		// An ignored document returns before any variable is touched, so the result variables keep
		// their earlier values.
		if(_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFilesFile, showIgnored, _logger, true)){
			return;
		}
		// Results are reset first, so a failure later leaves success False and the value empty
		// rather than stale.
		if(!string.IsNullOrEmpty(successVariable)){
			_engine.SetVariable<string>(successVariable, bool.FalseString);
		}
		if (!string.IsNullOrEmpty(variable))
		{
			_engine.SetVariable<string>(variable, string.Empty);
		}
		PdfDocument doc;
		try
		{
			doc = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
		}
		catch (Exception exc)
		{
			_logger.LogError(exc, exc.Message);
			// A missing file is only logged; any other load failure goes to HandleError with the
			// corrupted-or-invalid message.
			if (!Common.PdfFileNotFound(exc, pdfFile)){
				_engine.HandleError(action, successVariable, errorVariable, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
			}
			return;
		}
		using (var theDoc = doc)
		{
			string? xfaDataset = null;
			try
			{
				// If reading fails, the error is logged and xfaDataset stays null. That skips
				// every output below, so success stays False.
				xfaDataset = theDoc.GetXfaDataSet();
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, "Could not check for XFA data in document {0}", pdfFile);
			}
			if (!string.IsNullOrEmpty(xfaDataset))
			{
				if (!string.IsNullOrEmpty(variable))
				{
					// In memory-XML mode the XML is stored under both variable_pointer and
					// variable_, and the named variable holds only the pointer's name. For
					// example, "xfa" gets "xfa_pointer", while "xfa_pointer" and "xfa_" get the
					// XML.
					if (saveXfaToMemoryVariable)
					{
						_engine.SetVariable<string>(variable + "_pointer", xfaDataset!);
						_engine.SetVariable<string>(variable, variable + "_pointer");
						_engine.SetVariable<string>(variable + "_", xfaDataset!);
					}
					else
					{
						_engine.SetVariable<string>(variable, xfaDataset!);
					}
				}
				// Success is set before the file write, so a failing write is only logged and
				// success stays True.
				if(!string.IsNullOrEmpty(successVariable)){
					_engine.SetVariable<string>(successVariable, bool.TrueString);
				}
				if (!string.IsNullOrEmpty(file))
				{
					try
					{
						// The StreamWriter creates the file or overwrites it.
						using (var writer = new StreamWriter(file))
						{
							writer.Write(xfaDataset);
						}
					}
					catch (Exception exc)
					{
						_logger.LogError(exc, "Error writing to file {0}", file);
					}
				}
			}
		}
	}
}
