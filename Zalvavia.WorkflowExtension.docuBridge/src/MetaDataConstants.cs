/*
 * Supplies two category strings and nine subject strings as compile-time constants. Each is a
 * plain label compared by its exact text.
 */
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.docuBridge;

public static class MetaDataConstants
{
    public const string Category      =  "docuBridge";
    public const string CategoryFoundation = "Foundation";

    public const string SubjectAttributes     = "Attributes";
    public const string SubjectCms            = "CMS";
    public const string SubjectExchange       = "Exchange";
    public const string SubjectImport         = "Import";
    public const string SubjectOther          = "Other";
    public const string SubjectPublish        = "Publish";
    public const string SubjectSearch         = "Search";
    public const string SubjectSystem         = "System";
    /// <summary>
    /// This is the only subject value containing a space, so any match against it must include that
    /// space.
    /// </summary>
    public const string SubjectUserManagement = "User Management";
}
