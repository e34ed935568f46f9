/*
 * Lists a PDF's annotations except the ignored types, reports each one as a finding, and joins
 * their texts into one string for a variable. Execute follows the same order as the other PDF
 * actions: it checks the ignore list, sets success to true, and loads the document. A load failure
 * returns early. The annotation enumeration is filtered by type before the loop, and the joined
 * string is written only after the document has been fully enumerated.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf
{
	public class FindAnnotationsAction : PdfiumAction, IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"pdf",
			"ignore_file_list",
			"show_ignored",
			"ignore_annotation_types",
			"save_result_to",
			"save_error_to",
			"save_success_to",
            "hide_findings",
            "report_error"
        };

		public FindAnnotationsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindAnnotationsAction> logger)
			: base(engine, backboneManager, context, logger) { /* NOP */ }

		public virtual string Id => ActionIds.FindAnnotations.ToString();

		public virtual string Category => "PDFIUM";

		public string Subject => "Misc";

		public string Name => "Annotations";

		public string LicenseKey => "PDF";

		public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			var pdfFile = parameters.GetParameterResolvedEx("pdf") ?? String.Empty;
			var ignoreFileList = parameters.GetParameter("ignore_file_list");
			var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
			// "Link,Widget" is the default both when the parameter is absent and when it is
			// present but empty.
			var annotationTypes = parameters.GetParameter("ignore_annotation_types", "Link,Widget");
			if (String.IsNullOrEmpty(annotationTypes))
			{
				annotationTypes = "Link,Widget";
			}
			var foundAnnotations = parameters.GetParameterResolved("save_result_to", false, String.Empty);
			var foundAnnotationsError = parameters.GetParameterResolved("save_error_to", false, String.Empty);
			var foundAnnotationsSuccess = parameters.GetParameterResolved("save_success_to", false, String.Empty);
			var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
			{
				return;
			}

			if (!String.IsNullOrEmpty(foundAnnotationsSuccess))
			{
				_engine.SetVariable(foundAnnotationsSuccess, "true");
			}

			PdfDocument doc;

			try
			{
				doc = _context.LoadPdfFile(_compatMode, pdfFile);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, ex.Message);
				// A corrupt file goes to HandleError, while a missing file only sets success to
				// false.
				if (!Common.PdfFileNotFound(ex, pdfFile))
				{
					_engine.HandleError(action, foundAnnotationsSuccess, foundAnnotationsError, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
				}
				else if (!String.IsNullOrEmpty(foundAnnotationsSuccess))
				{
					_engine.SetVariable(foundAnnotationsSuccess, "false");
				}
				return;
			}

			using (var doc1 = doc)
			{
				var annotations = String.Empty;

				// The list is split on commas or pipes, so "Link|Popup, Widget" gives link, popup
				// and widget. Matching below is case-insensitive anyway.
				string[] ignoredTypes = annotationTypes.ToLowerInvariant().Split([',', '|'],
					StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				// Multi-action processing and details are always off here, and the PDFium flag is
				// chosen the same way as in the selected-annotations action.
				foreach (var info in _engine.GetAnnotations(pdfFile, doc1, false,
					false, (_compatMode == CompatMode.Pdfium ||
						_context.PdfiumFallbackApplicable(doc, onlyWhenYappCouldNotOpenPdf: true)), _logger)
					.Where(info => !ignoredTypes.Any(s => String.Equals(s, info.AnnotationType,
					StringComparison.InvariantCultureIgnoreCase))))
				{
					var content = info.Content;
					// Empty content, or content equal to the localized no-text placeholder, gets
					// the type appended. For example, empty content on an Ink annotation becomes "
					// / Ink".
					if (String.IsNullOrEmpty(content) || content.Equals(_engine.Localization.Get("i18n_txt_rpt_pdf_no_text_annotation")))
					{
						content = $"{content} / {info.AnnotationType}";
					}
					if (!hideFindings)
					{
						_engine.Reporting.AddFindingPdf(action, pdfFile, String.Empty, false, [pdfFile, $"{info.Page+1:000000}", content]);
					}
					// Every entry is followed by a pipe, so two annotations give "A|B|", and none
					// gives an empty string.
					annotations = $"{annotations}{content}|";
				}

				//save findings
				if (!String.IsNullOrEmpty(foundAnnotations))
				{
					// The variable is written even when no annotation was found, which leaves it
					// empty.
					_engine.SetVariable(foundAnnotations, annotations);
				}
			}
		}
	}
}
