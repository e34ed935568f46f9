/*
 * Holds the attribute key strings as constants and grouped by region, with GetKeys to list them
 * all. Document keys start with 1, Version keys with 2, and simple object and folder keys with 3.
 * The custom definitions start with Y or X. GetKeys uses reflection, so any constant added here is
 * listed without further registration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalvavia.Workflow.Connector;

/// <summary>
///     Class consisting of custom attribute key names.
/// </summary>
public static class AttributeKeys
{
    #region Document related attributes

    /// <summary>
    /// The keys shared by the Document, Version and Object groups use the same two-letter suffix,
    /// so for example DocumentCreatedBy, VersionCreatedBy and ObjectCreatedBy differ only in the
    /// leading digit.
    /// </summary>
    public const string DocumentId = "1ID";
    public const string DocumentPermission = "1PM";
    public const string DocumentCreatedBy = "1CB";
    public const string DocumentCreateDate = "1CD";
    public const string DocumentUpdatedBy = "1UB";
    public const string DocumentUpdateDate = "1UD";
    public const string DocumentLastModified = "1LM";
    public const string DocumentLockedBy = "1LB";
    public const string DocumentLockDate = "1LD";
    public const string DocumentIsLocked = "1LC";
    public const string DocumentIsVisible = "1VS";
    public const string DocumentIsInternal = "1IT";
    public const string DocumentACLIds = "1AC";
    public const string DocumentDescription = "1DS";
    public const string DocumentType = "1DT";
    public const string DocumentOwner = "1OW";
    public const string DocumentCurrentVersionId = "1CV";

    #endregion Document related attributes

    #region Version

    /// <summary>
    /// VersionNo (2VN) and the custom VersionNumber (YVN) are separate keys with different values.
    /// </summary>
    public const string VersionId = "2ID";
    public const string VersionPermission = "2PM";
    public const string VersionCreatedBy = "2CB";
    public const string VersionCreateDate = "2CD";
    public const string VersionUpdatedBy = "2UB";
    public const string VersionUpdateDate = "2UD";
    public const string VersionLastModified = "2LM";
    public const string VersionLockedBy = "2LB";
    public const string VersionLockDate = "2LD";
    public const string VersionIsLocked = "2LC";
    public const string VersionIsVisible = "2VS";
    public const string VersionIsInternal = "2IT";
    public const string VersionACLIds = "2AC";
    public const string VersionNo = "2VN";
    public const string VersionCurrentObjectId = "2CO";
    public const string VersionDocumentId = "2PI";
    public const string VersionIsCurrent = "2CU";

    #endregion Version

    #region Simple Object

    /// <summary>
    /// ObjectIsCheckedOut is 3CO and VersionCurrentObjectId is 2CO, so the leading digit alone
    /// keeps these keys apart.
    /// </summary>
    public const string ObjectId = "3ID";
    public const string ObjectPermission = "3PM";
    public const string ObjectCreatedBy = "3CB";
    public const string ObjectCreateDate = "3CD";
    public const string ObjectUpdatedBy = "3UB";
    public const string ObjectUpdateDate = "3UD";
    public const string ObjectLastModified = "3LM";
    public const string ObjectLockedBy = "3LB";
    public const string ObjectLockDate = "3LD";
    public const string ObjectIsLocked = "3LC";
    public const string ObjectIsVisible = "3VS";
    public const string ObjectVersionId = "3PI";
    public const string ObjectIsInternal = "3IT";
    public const string ObjectACLIds = "3AC";
    public const string ObjectIsValidEx = "3VX";
    public const string ObjectCheckedOutBy = "3OB";
    public const string ObjectCheckOutDate = "3OD";
    public const string ObjectIsCheckedOut = "3CO";
    public const string ObjectFileType = "3WT";
    public const string ObjectPageCount = "3PC";
    public const string ObjectRefFile = "3RF";
    public const string ObjectMD5 = "3MD";
    public const string ObjectFormatVersion = "3FV";
    public const string ObjectSize = "3SZ";
    public const string ObjectProtected = "3PT";

    #endregion Simple Object

    #region Folder

    /// <summary>
    /// Folder keys share the 3 prefix with the simple object keys, so a new folder key must not
    /// reuse a suffix from the region above. None of the current ones does; for example,
    /// FolderFormat is 3FT while ObjectFormatVersion is 3FV.
    /// </summary>
    public const string FolderFormat = "3FT";
    public const string FolderGeneration = "3GN";
    public const string FolderContainerId = "3CI";
    public const string FolderIsImported = "3IP";
    public const string FolderExcludeFromSequencing = "3EX";
    public const string FolderIsActivity = "3RA";
    public const string FolderActivityId = "3RI";
    public const string FolderSubmissionDate = "3SD";

    #endregion Folder

    #region Custom Definitions

    /// <summary>
    /// Custom keys start with a letter instead of a digit, so they cannot collide with the three
    /// numbered groups.
    /// </summary>
    public const string DocumentKey = "YCI";
    public const string VersionNumber = "YVN";
    public const string VersionKey = "YOI";
    public const string ObjectKey = "YCT";
    public const string PageId = "YPN";
    public const string ConfigurationId = "YCU";
    public const string DocTypeId = "YDU";
    public const string IncludeBookmarkOption = "XBK";
    public const string NodeTitleDisplayOption = "XDF";
    public const string PaginationBy = "XP0";
    public const string DefPageOption = "XP1";
    public const string PrintConfiguration = "XPC";
    public const string PartLevelDefinition = "XPT";
    public const string StructureNoDefinition = "XST";
    public const string NodeAutomateTocFlag = "XTC";
    public const string VolumeSetting = "XVL";
    public const string VersionUpdateOption = "XVR";
    public const string GenerateTocOption = "XTO";
    public const string HeaderSetting = "XHD";
    public const string FooterSetting = "XFT";
    public const string StructureNoExtension = "XSE";
    public const string TabSheetDefinition = "XTS";
    public const string EctdId = "XID";
    public const string EctdAncestorId = "XMF";
    public const string ReferencedNode = "XRF";
    public const string ImportApplicationFolder = "XAF";
    public const string ImportSubmissionFolder = "XSF";
    public const string ImportIndexFileMD5 = "XM5";
    public const string PublishingSubmissionFolder = "XPF";

    /// <summary>
    /// Cache for GetKeys, filled on the first call and never reset. It is private, so the
    /// public-only reflection below does not pick it up.
    /// </summary>
    private static List<string>? _keys;

    /// <summary>
    /// Reads every public static field, which includes each const above, and keeps the non-empty
    /// string values. Adding any other public static string field here would add it to the list.
    /// Duplicates are not removed, so a value reused by two constants appears twice. The cached
    /// list instance is returned on every later call.
    /// </summary>
    public static IEnumerable<string> GetKeys()
    {
        return _keys ??= typeof(AttributeKeys)
                         .GetFields(BindingFlags.Static | BindingFlags.Public)
                         .Select(f => f.GetValue(null) as string)
                         .Where(k => !string.IsNullOrEmpty(k))
                         .ToList()!;
    }

    #endregion Custom Definitions
}
