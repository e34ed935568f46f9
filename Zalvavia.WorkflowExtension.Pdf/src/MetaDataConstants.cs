/*
 * Holds two category strings and nine subject strings as compile-time constants. Unlike the
 * snake_case parameter names, these are capitalised words with spaces, and one subject contains a
 * slash, so an exact comparison must match case, spaces and the slash.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

public static class MetaDataConstants
{
    #region Categories

    public const String CategoryPdf = "PDF";
    public const String CategoryPdfium = "PDFIUM";

    #endregion

    #region Subjects

    public const String SubjectBookmarks = "Bookmarks";
    public const String SubjectHyperlinks = "Hyperlinks";
    public const String SubjectHyperlinks_BookmarksCaches = "Hyperlinks/Bookmarks caches";
    public const String SubjectInitialization = "Initialization";
    public const String SubjectMisc = "Misc";
    public const String SubjectPages = "Pages";
    public const String SubjectProtection = "Protection";
    public const String SubjectTablesOfContents = "Tables of Contents";
    public const String SubjectText = "Text";

    #endregion
}
