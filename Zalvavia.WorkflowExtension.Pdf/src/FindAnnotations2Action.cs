/*
 * Finds a PDF's annotations, keeps those whose types pass the requested filters, and reports them,
 * collects them as XML, or both. Execute reads every parameter first. It lets the shared context
 * skip ignored documents, sets the success variable to true before loading, and returns early if
 * loading fails. Annotations come from the engine's enumerator, and the filter rule used depends
 * on whether the PDFium path is in use. Each annotation that survives feeds the report and one
 * shared XmlDocument, which is saved to a file, stored in a variable, or both after the loop.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf
{
	public class FindAnnotations2Action : PdfiumAction, IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"pdf",
			"ignore_file_list",
			"show_ignored",
			"annotation_types",
			"save_result_to_var",
			"save_result_to_file",
			"show_in_report",
			"include_details",
			"report_error",
			"use_subreport_output",
            "show_in_report",
			"process_multi_actions"

        };

		public FindAnnotations2Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindAnnotations2Action> logger)
			: base(engine, backboneManager, context, logger) { /* NOP */ }

		public virtual string Id => ActionIds.FindAnnotations2.ToString();

		public virtual string Category => "PDFIUM";

		public string Subject => "Misc";

		public string Name => "Annotations, selected";

		public string LicenseKey => "PDF";

		public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			// Falls back to an empty string so later calls never receive null for the file path.
			var pdfFile = parameters.GetParameterResolvedEx("pdf") ?? String.Empty;
			var ignoreFileList = parameters.GetParameter("ignore_file_list");
			var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
			var annotationTypes = parameters.GetParameterResolved("annotation_types", false, String.Empty);
			var actionTypes = parameters.GetParameterResolved("action_types", false, String.Empty);
			var saveResultToVar = parameters.GetParameter("save_result_to_var", String.Empty);
			var saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, String.Empty);
			// Despite its name, this holds the show_in_report flag: it gates the report findings,
			// not the saved variable.
			var saveVarPath = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));
			var want_subreport_output = _engine.BoolFromString(parameters.GetParameter("use_subreport_output", "false"));
			var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, String.Empty);
			var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, String.Empty);
			var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
			var process_multi_actions = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
			var includeDetails = _engine.BoolFromString(parameters.GetParameterResolved("include_details", false, "false"));


			// When the document is ignored, nothing is written, not even the success variable.
			if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
			{
				return;
			}

			// Success is set before loading; load or save failures below overwrite it with false
			// or hand it to HandleError.
			if (!String.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "true");
			}

			PdfDocument doc;
			try
			{
				doc = _context.LoadPdfFile(_compatMode, pdfFile);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, ex.Message);

				// A corrupt or unreadable file goes through HandleError with a localized message,
				// while a missing file only sets success to false and adds no report entry.
				if (!Common.PdfFileNotFound(ex, pdfFile))
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
				}
				else if (!String.IsNullOrEmpty(saveSuccessTo))
				{
					_engine.SetVariable(saveSuccessTo, "false");
				}
				return;
			}

			using (var doc1 = doc)
			{
				var annotationsXml = new XmlDocument();
				annotationsXml.AppendChild(annotationsXml.CreateElement("root"));

				// An empty value or "*" disables a filter. For example, "Link, Widget" becomes the
				// trimmed, case-insensitive set {Link, Widget}.
				var allAnnotationTypes = String.IsNullOrEmpty(annotationTypes) || annotationTypes.Equals("*");
				var allActionTypes = String.IsNullOrEmpty(actionTypes) || actionTypes.Equals("*");

				var annotationTypeFilter = allAnnotationTypes
					? new HashSet<string>()
					: annotationTypes!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
						.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

				var actionTypeFilter = allActionTypes
					? new HashSet<string>()
					: actionTypes!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
						.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

                // The last flag selects the PDFium path: either compat mode is Pdfium, or the
                // fallback applies because Yapp could not open the file.
                foreach (var info in _engine.GetAnnotations(pdfFile, doc1, process_multi_actions,
					includeDetails, ((_compatMode == CompatMode.Pdfium ||
						_context.PdfiumFallbackApplicable(doc, onlyWhenYappCouldNotOpenPdf: true))), _logger))
				{
					// On the PDFium path, both the annotation type and the action type must pass.
					// Otherwise action types are ignored, and the annotation type passes if it is
					// in the set or matches the set's first entry used as a case-sensitive regex,
					// so "Hi.*" keeps "Highlight". For example, with annotation_types "Text" and
					// action_types "URI", a Text annotation whose action is GoTo is skipped on the
					// PDFium path but kept on the other.
					if ((_compatMode == CompatMode.Pdfium || _context.PdfiumFallbackApplicable(doc, false))
						? !((allAnnotationTypes || annotationTypeFilter.Contains(info.AnnotationType))
						&& (allActionTypes || actionTypeFilter.Contains(info.ActionType)))
						: !(allAnnotationTypes || annotationTypeFilter.Contains(info.AnnotationType)
						|| Regex.IsMatch(info.AnnotationType, annotationTypeFilter.First())))
					{
						continue;
					}

					if (saveVarPath)
					{
						// Subreport output or Yapp mode gives separate columns; otherwise one
						// combined line is written. Page indexes are zero-based, so page 0 prints
						// as "000001".
						if (want_subreport_output || _compatMode == CompatMode.Yapp)
						{
							_engine.Reporting.AddFindingPdf(action, pdfFile, String.Empty, false, [pdfFile, $"{info.Page + 1:000000}", info.Content, info.AnnotationType]);
						}
						else
						{
							_engine.Reporting.AddFindingPdf(action, pdfFile, null, false, [$"{pdfFile} / Page:{info.Page + 1:000000} / Type: {info.AnnotationType} / Content: {info.Content} / Position: {info.Rect}"]);
						}
					}
					// XML is built only when a file or variable destination was requested, which
					// avoids the cost otherwise.
					if (!String.IsNullOrEmpty(saveResultToFile) || !String.IsNullOrEmpty(saveResultToVar))
					{
						var annot = annotationsXml.DocumentElement!.AppendChild(XmlHelper.Child(annotationsXml, "annotation", ""))!;
						annot.AppendChild(XmlHelper.Child(annotationsXml, "page", (info.Page + 1).ToString()));
						annot.AppendChild(XmlHelper.Child(annotationsXml, "text", info.Content));
						annot.AppendChild(XmlHelper.Child(annotationsXml, "type", info.AnnotationType));
						if (includeDetails)
						{
							// Raw data is passed through MakeStringXmlCompliant before being
							// stored as element text.
							annot.AppendChild(XmlHelper.Child(annotationsXml, "raw", XmlHelper.MakeStringXmlCompliant(info.Raw)));
						}
					}
				}

				if (!String.IsNullOrEmpty(saveResultToFile))
				{
					try
					{
						// A failed save is logged and leaves success false; the variable below is
						// still set.
						annotationsXml.Save(saveResultToFile);
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Error saving annotation info");
						if (!String.IsNullOrEmpty(saveSuccessTo))
							_engine.SetVariable(saveSuccessTo, "false");
					}
				}

				if (!String.IsNullOrEmpty(saveResultToVar))
				{
					// The whole document is stored; if nothing matched, this is just the empty
					// root element.
					_engine.SetVariableWithIndirection(saveResultToVar, annotationsXml.OuterXml);
				}
			}
		}
	}
}
