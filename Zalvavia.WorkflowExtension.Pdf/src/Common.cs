using System.Drawing;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Helpers shared by the PDF actions: document checks, link targets and report text.
/// </summary>
public static class Common
{
    /// <summary>
    /// Numbers in reports and parameters are written and read in US English form ("1.5").
    /// </summary>
    public static readonly CultureInfo UsEnglishCulture = CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// True when opening failed because the file is missing, which callers only log.
    /// </summary>
    public static bool PdfFileNotFound(this Exception ex, string file)
    {
        return ex is FileNotFoundException or DirectoryNotFoundException
               || (ex is PdfLoadException loadException && loadException.Error == PdfLoadError.File)
               || !File.Exists(file);
    }

    /// <summary>
    /// False when PDFium finds the cross-reference table broken or the check itself fails.
    /// </summary>
    public static bool HasValidCrossReferenceTableEx(IWorkflowEngine engine, ILogger logger, PdfDocument doc)
    {
        try
        {
            return doc.Library.FPDF_DocumentHasValidCrossReferenceTable(doc.Handle);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not check the cross-reference table");
            return false;
        }
    }

    /// <summary>
    /// Returns false with page set to the zero-based index of the first page that cannot be loaded.
    /// A page whose text holds one of xfaTags (the placeholder text a viewer shows for an XFA form
    /// it cannot render) sets page too. page stays -1 when every page is fine.
    /// </summary>
    public static bool CheckCorruptedPages(PdfDocument doc, string[] xfaTags, out int page)
    {
        page = -1;
        var pageCount = doc.GetPageCount();
        for (var i = 0; i < pageCount; i++)
        {
            using var pdfPage = doc.LoadPage(i);
            if (pdfPage == null)
            {
                page = i;
                return false;
            }
            if (xfaTags.Length == 0)
                continue;
            using var textPage = pdfPage.LoadTextPage();
            var text = textPage?.GetVisibleText(0, 0, 0, 0) ?? string.Empty;
            if (xfaTags.Any(tag => text.Contains(tag, StringComparison.InvariantCultureIgnoreCase)))
            {
                page = i;
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// A catalog /AcroForm makes a form; unless withoutFields, it must also hold fields.
    /// </summary>
    public static bool IsAcroForm(PdfDocument doc, bool withoutFields)
    {
        var acroForm = doc.GetCatalog()?.GetDictionaryValue("AcroForm");
        if (acroForm == null)
            return false;
        return withoutFields || acroForm.GetArrayValue("Fields")?.GetLength() > 0;
    }

    /// <summary>
    /// AES-256 is security handler version 5 (revisions 5 and 6), whose crypt filter is AESV3.
    /// </summary>
    public static bool IsAes256Encrypted(this PdfDocument doc)
    {
        var encrypt = doc.GetEncryptDictionary();
        if (encrypt == null)
            return false;
        return encrypt.GetIntegerValue("V") == 5
               || encrypt.GetDictionaryValue("CF")?.GetDictionaryValue("StdCF")?.GetNameValue("CFM") == "AESV3";
    }

    /// <summary>
    /// Marks the inner entries of runs of consecutive page numbers with "-1", so "1","2","3","7"
    /// becomes "1","-1","3","7"; callers turn the marks into dashes ("1-3, 7"). A list that is not
    /// all numbers is returned as it is.
    /// </summary>
    public static List<string> OptimizeSummary(List<string> list, ILogger logger)
    {
        try
        {
            for (var i = 1; i < list.Count - 1; i++)
            {
                var prev = int.Parse(list[i - 1]);
                var cur = int.Parse(list[i]);
                var next = int.Parse(list[i + 1]);
                if (cur == next - 1 && (prev == -1 || prev == cur - 1))
                    list[i] = "-1";
            }
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Unable to optimize list '{0}'.", string.Join(",", list));
        }
        return list;
    }

    /// <summary>
    /// A known colour name ("Red") or a hex value with or without '#' ("#0000FF", "0000FF").
    /// Throws on anything else.
    /// </summary>
    public static PdfColor GetPdfColor(string value)
    {
        var color = Color.FromName(value);
        if (!color.IsKnownColor)
            color = ColorTranslator.FromHtml(value.StartsWith('#') ? value : "#" + value);
        return new PdfColor(color.R, color.G, color.B, color.A);
    }

    /// <summary>
    /// Turns a PDF file specification into a path of this platform: "/C/dir/a.pdf" is the PDF form
    /// of "C:\dir\a.pdf" on Windows; elsewhere backslashes become slashes.
    /// </summary>
    public static string FormatFileSpecForPlatform(string name)
    {
        if (!OperatingSystem.IsWindows())
            return name.Replace('\\', '/');
        if (name.Length > 2 && name[0] == '/' && char.IsLetter(name[1]) && name[2] == '/')
            name = name[1] + ":" + name[2..];
        return name.Replace('/', '\\');
    }

    /// <summary>
    /// The file named by a Launch or GoToR action as written in the PDF: the /F entry (for Launch
    /// also /Win /F); in a file specification dictionary /UF when preferUf, else /F, else /UF.
    /// </summary>
    public static string GetRawFilePath(PdfAction action, bool preferUf)
    {
        var file = action.GetValue("F")?.Resolve() ?? action.GetDictionaryValue("Win")?.GetValue("F")?.Resolve();
        if (file == null)
            return string.Empty;
        if (file.IsName() || file.IsString())
            return file.GetText();
        if (!file.IsDictionary())
            return string.Empty;
        var fileSpec = file.AsDictionary();
        string Text(string key) => fileSpec.HasKey(key) ? fileSpec.GetValue(key)?.Resolve()?.GetText() ?? string.Empty : string.Empty;
        var name = preferUf ? Text("UF") : string.Empty;
        if (string.IsNullOrEmpty(name))
            name = Text("F");
        return string.IsNullOrEmpty(name) ? Text("UF") : name;
    }

    /// <summary>
    /// The full path of the file a Launch or GoToR action targets, relative paths taken from the
    /// folder of filename; null for other actions. A rooted target marks info rooted. Malformed
    /// paths throw, which callers record as an unknown link.
    /// </summary>
    public static string? GetDestinationFile(IBackboneManager backboneManager, string filename, PdfAction action, LinkInfo info, bool preferUf)
    {
        if (action.GetActionType() is not (PdfActionType.Launch or PdfActionType.RemoteGoto))
            return null;
        var target = GetRawFilePath(action, preferUf);
        if (target.Contains('\0'))
            target = target[..target.IndexOf('\0')];
        target = FormatFileSpecForPlatform(target);
        info.Target = target;
        info.TargetFile = target;
        if (string.IsNullOrEmpty(target))
            return null;
        if (PathsHelper.IsPathRooted(target))
        {
            info.LinkType |= LinkType.rooted;
            return target;
        }
        return backboneManager.BuildFullPath(new FileInfo(filename).DirectoryName!, target);
    }

    /// <summary>
    /// Groups the links that pass the iLinkInfos filter (all when null) by the full path of their
    /// target file (a "#page" part dropped, relative targets taken from folder), ignoring case.
    /// IncludeTargetExists true keeps only targets that exist, false only missing ones, null all.
    /// </summary>
    public static Dictionary<string, IEnumerable<LinkInfo>> GetLinkDictionary(this IBackboneManager backboneManager, IEnumerable<LinkInfo> links, string folder, bool? IncludeTargetExists = null, Func<LinkInfo, bool>? iLinkInfos = null)
    {
        return links
            .Where(iLinkInfos ?? (_ => true))
            .GroupBy(info =>
            {
                var target = info.TargetFile ?? string.Empty;
                var hash = target.IndexOf('#');
                if (hash >= 0)
                    target = target[..hash];
                return backboneManager.BuildFullPath(folder, target);
            }, StringComparer.InvariantCultureIgnoreCase)
            .Where(group => IncludeTargetExists == null || backboneManager.FileExists(group.Key) == IncludeTargetExists)
            .ToDictionary(group => group.Key, group => (IEnumerable<LinkInfo>)group.ToList(), StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Writes an object in PDF syntax with single spaces: "&lt;&lt; /S /Launch /NewWindow true &gt;&gt;".
    /// Indirect references are written as "n g R" and not followed, so cycles end.
    /// </summary>
    public static string GetRawTextFormatted(PdfObject obj)
    {
        var text = new StringBuilder();
        AppendRawText(text, obj);
        return text.ToString();
    }

    private static void AppendRawText(StringBuilder text, PdfObject? obj)
    {
        switch (obj?.GetObjectType())
        {
            case PdfObjectType.Boolean:
                text.Append(obj.GetInteger() != 0 ? "true" : "false");
                break;
            case PdfObjectType.Number:
                text.Append(obj.GetNumber().ToString(CultureInfo.InvariantCulture));
                break;
            case PdfObjectType.String:
                text.Append('(').Append(obj.GetText()).Append(')');
                break;
            case PdfObjectType.Name:
                text.Append('/').Append(obj.GetText());
                break;
            case PdfObjectType.Reference:
                text.Append(obj.GetObjNum()).Append(' ').Append(obj.GetGenNum()).Append(" R");
                break;
            case PdfObjectType.Array:
                text.Append('[');
                var first = true;
                foreach (var element in obj.AsArray().EnumerateElements())
                {
                    if (!first)
                        text.Append(' ');
                    first = false;
                    AppendRawText(text, element);
                }
                text.Append(']');
                break;
            case PdfObjectType.Dictionary:
                AppendDictionary(text, obj.AsDictionary());
                break;
            case PdfObjectType.Stream:
                AppendDictionary(text, obj.AsStream().GetDictionary());
                text.Append(" stream");
                break;
            default:
                text.Append("null");
                break;
        }
    }

    private static void AppendDictionary(StringBuilder text, PdfDictionary? dictionary)
    {
        text.Append("<<");
        foreach (var (key, value) in dictionary?.EnumerateValues() ?? [])
        {
            text.Append(" /").Append(key).Append(' ');
            AppendRawText(text, value);
        }
        text.Append(" >>");
    }
}
