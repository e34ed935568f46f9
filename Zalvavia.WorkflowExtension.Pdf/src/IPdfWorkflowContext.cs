using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// The per-run PDF state that all actions of this extension share (see WorkflowExtensionPdf):
/// open files, ignore lists and counts, cached links and fonts, link totals and the PDFium
/// instance of the running thread.
/// </summary>
public interface IPdfWorkflowContext
{
    bool OpenFile(string filename);
    bool CloseFile(string filename, out TimeSpan duration);
    /// <summary>
    /// pageCount is null when the count is unknown. InitializeLoopAction passes null when it never
    /// read one.
    /// </summary>
    bool AddCorruptFileInfo(string filename, bool isCorrupt, int? pageCount = null);
    bool AddNonStandardSecurityFile(string filename, int? pageCount = null);
    void CleanupCache(string filename);
    void SetIgnoreList(string ignoreList);
    /// <summary>
    /// A true result means the action stops at once. The callers shown pass true for
    /// skipWhenUserPasswordSet.
    /// </summary>
    bool IgnoreThisDocument(IWorkflowAction action, int implementationIndex,
        bool skipWhenUserPasswordSet, string fileName, string ignoreList, bool showIgnored = false, ILogger? logger = null, bool skipWhenFileExtensionNotPdf = true);
    /// <summary>
    /// ignoreCorrupted comes before showIgnored here, unlike IgnoreThisDocument. Positional
    /// arguments must follow this order.
    /// </summary>
    bool IgnoreThisDocumentEx(IWorkflowAction action, int implementationIndex,
        bool skipWhenUserPasswordSet, string fileName, string ignoreList, bool ignoreCorrupted,
        bool showIgnored = false, ILogger? logger = null, bool skipWhenFileExtensionNotPdf = true);
    /// <summary>
    /// The key is any string. InitializeLoopAction counts under "INIT" for every file.
    /// </summary>
    int GetIgnoredFileCount(string guid);
    void IncrementIgnoredFileCount(string guid);
    IEnumerable<FontInfo> GetFonts(string filename, PdfDocument? doc, out bool fontsFound);
    IEnumerable<LinkInfo> GetBookmarks(string filename, PdfDocument? doc, bool multiActions = false, string? caseSensitive = null, bool checkDestinations = false, bool totalCountOnly = false, ILogger? logger = null);
    IEnumerable<LinkInfo> YappGetBookmarks(string strFile, PdfDocument? doc, bool multiActions, string? caseSensitive,
        bool checkDestinations = false, bool totalCountOnly = false, bool includeEncrypted = true, ILogger? logger = null);
    IEnumerable<LinkInfo> GetHyperlinks(string filename, PdfDocument? doc, bool multiActions = false, string? caseSensitive = null, bool checkDestinations = false, bool totalCountOnly = false, ILogger? logger = null);
    IEnumerable<LinkInfo> YappGetHyperlinks(string filename, PdfDocument? doc, bool multiActions, string? caseSensitive, bool checkDestinations = false, bool totalCountOnly = false, bool includeEncrypted = true, ILogger? logger = null);
    long GetTotalHyperlinksCount(LinkType linkType = LinkType.notset, bool relyOnCleanUp = false);
    long GetTotalBookmarksCount(LinkType linkType = LinkType.notset, bool relyOnCleanUp = false);
    string CheckMagnificationAndPageLayout(PdfDocument doc, bool allowSinglePageLayout, bool checkforJavaScript = false, ILogger? logger = null, CompatMode compatMode = CompatMode.Pdfium);
    bool PdfiumFallbackApplicable(PdfDocument doc, bool onlyWhenYappCouldNotOpenPdf = false);
    /// <summary>
    /// The result is nullable. The callers shown pass null for both password and logger.
    /// </summary>
    PdfDocument? LoadPdfFile(CompatMode compatMode, string filename, string? password = null, ILogger? logger = null);
    PdfiumLib GetPdfium();
}
