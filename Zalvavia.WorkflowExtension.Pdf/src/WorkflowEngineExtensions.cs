/*
 * Extension helpers that connect the workflow engine's parameter, variable, localization and
 * reporting services to PDFium-based PDF inspection. Parameter lookups prefer the module
 * parameters and fall back to the action's own. IgnoreFile checks a file name against a
 * comma-separated list of regex or substring entries. The report helpers turn a LinkInfo flagged
 * broken or corrupt into a localized PDF finding. GetAnnotations walks each page's Annots array
 * and builds one AnnotationInfo per annotation that has a Subtype, plus, on request, one for each
 * nested action reached through GetAction.
 */
using System.Text.RegularExpressions;
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

internal static class WorkflowEngineExtensions
{
	public static int GetImplementationIndex(this IActionParameters parameters)
	{
		// Yields -1 when ModParams is null, the parameter is absent, or its text is not an
		// integer, since int.TryParse fails on null and on non-numeric input.
		if (!int.TryParse(parameters.ModParams?.GetParameter(name: "r_implementationindex"), out int result))
		{
			return -1;
		}
		return result;
	}

	public static bool IncludeEncryptedCompatible(this IWorkflowEngine engine)
	{
		return engine.GetVariable(name: "r_pdf_include_encrypted_compatible", defaultValue: false);
	}

	public static string? GetParameterResolvedEx(this IActionParameters parameters, string name, bool isRegexScope = false)
	{
		var value = parameters.ModParams.GetParameterResolved(name: name, isRegexScope: isRegexScope);
		// Only a non-empty module value wins, so an empty string falls through to the action's own
		// parameter.
		if (!String.IsNullOrEmpty(value))
		{
			return value;
		}
		return parameters.GetParameterResolved(name: name, isRegexScope: isRegexScope);
	}

	public static string? GetParameterResolvedEx(this IActionParameters parameters, string name, bool isRegexScope, string valueForLegacyProfiles)
	{
		var value = parameters.ModParams.GetParameterResolved(name: name, isRegexScope: isRegexScope);
		if (!String.IsNullOrEmpty(value))
		{
			return value;
		}
		// The legacy-profile value is passed only to the fallback lookup, never to the
		// module-parameter lookup.
		return parameters.GetParameterResolved(name: name, isRegexScope: isRegexScope, valueForLegacyProfiles: valueForLegacyProfiles);
	}

	public static bool IgnoreFile(this IWorkflowEngine engine, string fileName, string ignoreList)
	{
		if (!String.IsNullOrEmpty(ignoreList))
		{
			// The whole list is resolved first, so a list whose variables expand to nothing
			// ignores no file.
			ignoreList = engine.ResolveVariables(text: ignoreList);
		}
		if (String.IsNullOrEmpty(ignoreList))
		{
			return false;
		}
		// Entries are split on commas with empties dropped and are not trimmed, so a pattern can't
		// contain a comma and a leading space defeats the prefix checks.
		var ignoreEntries = ignoreList.Split(',', StringSplitOptions.RemoveEmptyEntries);
		foreach (var text in ignoreEntries)
		{
			if (text.StartsWith("RegEx:"))
			{
				// The entry is resolved again in regex context, then every "RegEx:" occurrence is
				// removed, so "RegEx:\.tmp$" matches "a.tmp".
				if (new Regex(engine.ResolveVariables(text: text, isRegexContext: true).Replace("RegEx:", String.Empty)).IsMatch(fileName))
				{
					return true;
				}
			}
			else if (text.StartsWith("[regex]"))
			{
				if (new Regex(engine.ResolveVariables(text: text, isRegexContext: true).Replace("[regex]", String.Empty)).IsMatch(fileName))
				{
					return true;
				}
			}
			else if (fileName.Contains(text, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	public static void ReportBrokenBookmark(this IWorkflowEngine engine, IWorkflowAction action, LinkInfo info, string sourceFile)
	{
		if (info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt))
		{
			// The page is padded to six digits, so page 7 is reported as "000007".
			engine.Reporting.AddFindingPdf(action, sourceFile, sourceFile, overrideActivitySubject: false, engine.Localization.AddWrapper(i18NCode: "i18n_txt_rpt_pdf_bookmark_is_not_working", parameters: [info.Page.ToString(format: "000000"), info.TargetFile]));
		}
	}

	public static void ReportBrokenLink(this IWorkflowEngine engine, IWorkflowAction action, LinkInfo info, string sourceFile)
	{
		if (info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt))
		{
			engine.Reporting.AddFindingPdf(action, sourceFile, sourceFile, overrideActivitySubject: false, engine.Localization.AddWrapper(i18NCode: "i18n_txt_rpt_pdf_hyperlink_is_not_working", parameters: [info.Page.ToString(format: "000000"), info.TargetFile]));
		}
	}

	public static PdfAction? GetAction(this PdfDictionary annotation)
	{
		var nameValue = annotation.GetNameValue(key: "Subtype");
		// An "A" entry on any other subtype is ignored, so such annotations yield null.
		var dictionaryValue = ((nameValue == "Link" || nameValue == "Screen" || nameValue == "Widget") ? annotation.GetDictionaryValue(key: "A") : null);
		if (dictionaryValue != null)
		{
			return new PdfAction(annotation.Document, dictionaryValue.Handle);
		}
		return null;
	}

	public static IEnumerable<AnnotationInfo> GetAnnotations(this IWorkflowEngine engine, string filename, PdfDocument? doc, bool multiActions = false, bool details = false, bool includeEncrypted = true, ILogger? logger = null)
	{
		if (doc == null)
		{
			return Array.Empty<AnnotationInfo>();
		}
		// Encrypted documents are logged and skipped only when includeEncrypted is false.
		if (doc.IsEncrypted())
		{
			logger?.LogInformation("GetAnnotations(): Document is encrypted:{0}", filename);
			if (!includeEncrypted)
			{
				return Array.Empty<AnnotationInfo>();
			}
		}
		var list = new List<AnnotationInfo>();
		// The page index is zero-based and counts every page dictionary, including pages without
		// Annots.
		var pageIndex = 0;
		foreach (var item in doc.EnumeratePageDictionaries())
		{
			var dictionaries = (item.GetArrayValue(key: "Annots")?.GetDictionaries() ?? Array.Empty<PdfDictionary>());
			foreach (var annotation in dictionaries)
			{
				AppendAnnotation(list, annotation, pageIndex, multiActions);
			}
			pageIndex++;
		}
		return list;
		void AppendActionInfo(List<AnnotationInfo> list, AnnotationInfo info, PdfAction? action)
		{
			// An empty ActionType means the action has no "S" name.
			info.ActionType = action?.GetNameValue(key: "S") ?? String.Empty;
			var jSCode = action?.GetJavaScript();
			if (!String.IsNullOrEmpty(jSCode))
			{
				info.JSCode = jSCode;
			}
			list.Add(info);
			// Entries are added depth-first, so a parent action's entry always precedes those of
			// its nested actions.
			if (multiActions && action != null)
			{
				foreach (var current in action.EnumerateActions())
				{
					// Each nested action gets its own copy of the annotation's entry, with its own
					// action type and script.
					AppendActionInfo(list, new AnnotationInfo(info) { JSCode = String.Empty }, current);
				}
			}
		}
		bool TryGetRect(PdfDictionary annotation, out FS_RECTF rect)
		{
			rect = FS_RECTF.Empty;
			var arrayValue = annotation.GetArrayValue(key: "Rect");
			// Only a four-element Rect counts; otherwise the entry keeps its default Rect.
			if ((arrayValue?.GetLength() ?? 0) != 4)
			{
				return false;
			}
			rect = new FS_RECTF(arrayValue?.GetFloatAt(0) ?? 0f, arrayValue?.GetFloatAt(1) ?? 0f, arrayValue?.GetFloatAt(2) ?? 0f, arrayValue?.GetFloatAt(3) ?? 0f);
			return true;
		}
		void AppendAnnotation(List<AnnotationInfo> list, PdfDictionary annotation, int pageIndex, bool multiActions)
		{
			var nameValue = annotation.GetNameValue(key: "Subtype");
			// Annotations without a Subtype produce no entry at all.
			if (String.IsNullOrEmpty(nameValue))
			{
				return;
			}
			var annotationInfo = new AnnotationInfo(-1, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty)
			{
				Page = pageIndex,
				AnnotationType = nameValue
			};
			if (TryGetRect(annotation, out var rect))
			{
				// The "F" format uses the current culture with two decimals, for example "[10.00,
				// 20.00, 110.00, 40.00]".
				annotationInfo.Rect = $"[{rect.left:F}, {rect.bottom:F}, {rect.right:F}, {rect.top:F}]";
			}
			annotationInfo.Content = annotation.GetStringValue(key: "Contents");
			if (String.IsNullOrEmpty(annotationInfo.Content))
			{
				annotationInfo.Content = engine.Localization.Get("i18n_txt_rpt_pdf_no_text_annotation");
			}
			if (details)
			{
				// Raw dictionary text is attached only when details are requested.
				annotationInfo.Raw = Common.GetRawTextFormatted(annotation);
			}
			var action = annotation.GetAction();
			if (action != null)
			{
				AppendActionInfo(list, annotationInfo, action);
			}
			else
			{
				// An annotation without an action is added exactly once.
				list.Add(annotationInfo);
			}
		}
	}
}
