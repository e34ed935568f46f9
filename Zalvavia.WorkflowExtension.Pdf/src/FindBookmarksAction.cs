/*
 * Finds bookmarks in a PDF and does one of two things. It can check their total against a
 * threshold, or it can report those that pass a type filter and destination regex or match an
 * invalid-syntax regex. Execute clears the result variable, honours the ignore list, parses
 * type_list into accepted, needed and excluded LinkType flag sets, and then loads the document.
 * Bookmarks are fetched once into an array, and counts use distinct IDs. Matching bookmarks are
 * reported and appended to one XmlDocument, and afterwards the counts and the XML go to the
 * requested variables.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.Pdf
{
	public class FindBookmarksAction : PdfiumAction, IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"pdf",
			"ignore_file_list",
            "type_list",
            "threshold",
            "weblink_pattern",
            "deep_tree_scan",
            "show_ignored",
            "invalid_link_syntax",
            "save_count_to",
            "destination_pattern",
            "hide_findings",
            "save_result_to",
            "save_matching_count_to"
		};

		public FindBookmarksAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindBookmarksAction> logger)
			: base(engine, backboneManager, context, logger) { /* NOP */ }

		public virtual string Id => ActionIds.FindBookmarks.ToString();

		public virtual string Category => "PDFIUM";

		public string Subject => "Bookmarks";

		public string Name => "Find Bookmarks";

		public string LicenseKey => "PDF";

		public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			var pdfFile = parameters.GetParameterResolvedEx("pdf") ?? String.Empty;
			var ignoreFileList = parameters.GetParameter("ignore_file_list");
			var typeList = parameters.GetParameterResolved("type_list") ?? "";
			var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
			var multiAction = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
			// "30000" is used both when the parameter is absent and when it is empty; a
			// non-numeric value is handled at parse time below.
			var thresholdStr = parameters.GetParameterResolved("threshold", false, "30000");
			if (String.IsNullOrEmpty(thresholdStr))
			{
				thresholdStr = "30000";
			}
			var saveCountTo = parameters.GetParameterResolved("save_count_to", false, String.Empty);
			var saveMatchingCountTo = parameters.GetParameterResolved("save_matching_count_to", false, String.Empty);
			var needResolve = _engine.BoolFromString(parameters.GetParameterResolved("deep_tree_scan", false, "false"));
			var linkSyntaxRegEx = parameters.GetParameterResolved("invalid_link_syntax", true, string.Empty);
			var weblinkPattern = parameters.GetParameterResolved("weblink_pattern", true, String.Empty);
			var destinationPattern = parameters.GetParameterResolved("destination_pattern", true, String.Empty);
			var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
			var saveResultTo = parameters.GetParameterResolved("save_result_to", false, String.Empty).Trim();
			var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, String.Empty);
			var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, String.Empty);
			var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, String.Empty);
			// The result variable is cleared before any early return, so an ignored or unloadable
			// document leaves it empty rather than holding an earlier value.
			if (!String.IsNullOrEmpty(saveResultTo))
			{
				_engine.SetVariable(saveResultTo, String.Empty);
			}

			if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
			{
				return;
			}
			var typesAccepted = LinkType.notset;
			var typesNeeded = LinkType.notset;
			var typesExcluded = LinkType.notset;

			// This is an exact, case-sensitive match that switches to threshold mode and skips the
			// type parsing.
			var totalNumberOfBookmarksOnly = typeList.Equals("excessiveusage");
			if (!totalNumberOfBookmarksOnly && !String.IsNullOrEmpty(typeList) && !typeList.Equals("*"))
			{
				// A "-X" entry excludes X, a "+X" entry both accepts and requires X, and a plain
				// "X" entry accepts X. Enum.Parse throws on an unknown name, and that happens
				// before loading and is not caught here.
				foreach (var entry in typeList.Split(','))
				{
					var operationType = entry.StartsWith('-') ? -1 : (entry.StartsWith('+') ? 1 : 0);
					var snippet = operationType == 0 ? entry : entry.Substring(1);
					var type = Enum.Parse<LinkType>(snippet);
					switch (operationType)
					{
						case -1: typesExcluded |= type; break;
						case 0: typesAccepted |= type; break;
						case +1: typesAccepted |= type; typesNeeded |= type; break;
					}
				}
			}

			PdfDocument doc;
			try
			{
				doc = _context.LoadPdfFile(_compatMode, pdfFile);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, ex.Message);
				// Here the report flag is the inverse of hide_findings, and a missing file returns
				// without touching the success variable.
				if (!Common.PdfFileNotFound(ex, pdfFile))
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
				}
				return;
			}

			using (var doc1 = doc)
			{
				// The full list also in threshold mode: its count is checked below, and a count-only
				// list (empty) would be cached as this file's bookmarks.
				var links = _context.GetBookmarks(pdfFile, doc1, multiAction, caseSensitive, typeList.Contains("destproblem"), false, _logger).ToArray();

				var xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.AppendChild(XmlHelper.Child(xmlDoc, "root", ""));


				// Duplicate entries with the same ID count once. For example, IDs 1, 1, 2, 3, 3
				// give 3.
				var linkCount = links.DistinctBy(info => info.ID).Count();
				int matchingSyntaxIssueCount = 0;

				if (totalNumberOfBookmarksOnly)
				{
					// A value such as "abc" falls back to 30000. A threshold of 0 flags any file
					// that has at least one bookmark and uses the generic message.
					var threshold = int.TryParse(thresholdStr, out var parsed) ? parsed : 30000;
					if (!hideFindings)
					{
						if (linkCount > threshold)
						{
							var msg = threshold > 0
								? _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmark_threshold", threshold.ToString())
								: _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_with_bookmarks");
							_engine.Reporting.AddFindingPdf(action, pdfFile, msg, false, [pdfFile, linkCount.ToString()]);
						}
						// The info line shows the context's total bookmark count, not this file's
						// linkCount.
						_engine.Reporting.UpdateInfo(action.Activity.Guid, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmarks_total"), [_context.GetTotalBookmarksCount(LinkType.notset, false).ToString()]);
					}
				}
				else
				{
					// The type loop runs only with a non-empty type list and no syntax regex,
					// except for "*", which passes every bookmark regardless of types or
					// destination pattern.
					var shouldShow = !String.IsNullOrEmpty(typeList) && String.IsNullOrEmpty(linkSyntaxRegEx);
					bool ShouldShow(LinkInfo info) => typeList == "*" || shouldShow && ShouldShow2(info) && ShouldShow3(info);
					// An accepted type needs any overlapping bit, a needed type needs all of its
					// bits, and an excluded type needs no overlap. With accepted A|B, needed B and
					// excluded C, a link of type A|B passes, A fails, and B|C fails.
					bool ShouldShow2(LinkInfo info) => (typesAccepted == LinkType.notset || (info.LinkType & typesAccepted) != 0) && (typesNeeded == LinkType.notset || (info.LinkType & typesNeeded) == typesNeeded) && (typesExcluded == LinkType.notset || (info.LinkType & typesExcluded) == 0);
					bool ShouldShow3(LinkInfo info) => String.IsNullOrEmpty(destinationPattern) || Regex.IsMatch(info.FullTargetPath, destinationPattern);
					// Deduplication happens after filtering, so the first matching entry per ID is
					// kept, and each kept entry adds to the matching count.
					foreach (var link in links.Where(ShouldShow).DistinctBy(info => info.ID))
					{
						if (!hideFindings)
						{
							_engine.Reporting.AddFindingPdf(action, pdfFile, String.Empty, false, [pdfFile, link.Name, link.Target]);
						}
						if (!String.IsNullOrEmpty(saveResultTo))
						{
							link.AddLinkToVar(xmlDoc, isBookmark: true);
						}
						matchingSyntaxIssueCount += 1;
					}

					// Links with an empty raw destination are skipped, and the regex sees only the
					// text before the first null character.
					bool Match(LinkInfo info) => !String.IsNullOrEmpty(info.DestRaw) && Regex.IsMatch(info.DestRawTillNullCharacter, linkSyntaxRegEx);
					if (!String.IsNullOrEmpty(linkSyntaxRegEx))
					{
						// Syntax matches are reported and added to the XML but are not counted. In
						// practice this loop and the type loop do not both add entries unless
						// type_list is "*".
						foreach (var link in links.Where(Match).DistinctBy(info => info.ID))
						{
							if (!hideFindings)
							{
								_engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmark_format_problem"), false, [pdfFile, link.Name, link.DestRawTillNullCharacter]);
							}
							if (!String.IsNullOrEmpty(saveResultTo))
							{
								link.AddLinkToVar(xmlDoc, isBookmark: true);
							}
						}
					}
				}
				// The distinct total is written in both modes, while the matching count stays 0 in
				// threshold mode.
				if (!String.IsNullOrEmpty(saveCountTo))
				{
					_engine.SetVariable(saveCountTo, linkCount.ToString());
				}
				if (!String.IsNullOrEmpty(saveMatchingCountTo))
				{
					_engine.SetVariable(saveMatchingCountTo, matchingSyntaxIssueCount.ToString());
				}

				if (!String.IsNullOrEmpty(saveResultTo))
				{
					// If nothing was added, this stores just the empty root element.
					_engine.SetVariableWithIndirection(saveResultTo, xmlDoc.OuterXml);
				}
			}
		}
	}
}
