/*
 * Enums for the server API, each numbered implicitly from 0 unless a value is given, so inserting
 * or reordering members shifts the numbers of all later implicit members; PermissionsDto is the
 * only bit-flag set among them.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public enum AttributeLevelDto
    {
        Other,
        Document,
        Version,
        Object,
        Node,
        /// <summary>
        /// The explicit 9 leaves 5 through 8 unnamed, while the members above run from Other 0 to
        /// Node 4.
        /// </summary>
        Activity = 9
    }

    public enum AttributeValidationErrorSeverityDto
    {
        /// <summary>
        /// Error is 0, so an unset severity defaults to Error.
        /// </summary>
        Error,
        Warning
    }

    public enum AttributeValueTypeDto
    {
        String,
        Long,
        Date,
        DateTime,
        Memo,
        Bool,
        Object,
        Uri
    }

    public enum CheckInMethodDto
    {
        NewDocument,
        NewVersion,
        NewRendition,
        Update,
        Discard,
    }

    public enum ColumnsLayoutPaneDto
    {
        Explorer,
        Sequences,
        ContentCatalog,
        Planning,
        FindNodes,
        FindBookmarks,
        FindAnnotations,
        FindHyperlinks,
        RelatedSequences,
        RelatedSequencesAdminInfo,
        Compiler,
        Scm,
    }

    public enum CopyMethodDto
    {
        NewDocument,
        NewVersion,
        NewRendition,
        NewApplication,
        NewSequence,
        NewApplicationTemplate,
    }

    public enum CreateMethodDto
    {
        DocumentFromUpload,
        VersionFromUpload,
        RenditionFromUpload,
        DocumentFromTemplate,
        VersionFromTemplate,
        RenditionFromTemplate,
        Application,

        /// <summary>
        /// These continue the implicit numbering after Application (6), so
        /// RelatedDocumentFromUpload is 7 and RelatedApplication is 9.
        /// </summary>
        RelatedDocumentFromUpload,
        RelatedDocumentFromTemplate,
        RelatedApplication
    }

    public enum DictionaryFilterModeDto
    {
        StartsWith,
        Contains,
        Wildcard,
        Regex,
    }

    public enum DictionaryPermissionModeDto
    {
        Default,
        Strict,
        Ignore
    }

    public enum DocumentObjectTypeDto
    {
        None,
        Search,
        Project,
        Submission,
        ProjectTemplate,
        SubmissionTemplate,
        CompoundObject,
        SimpleObject,
        ApplicationView
    }
    
    /// <summary>
    /// Numbers differ from DocumentObjectTypeDto: a numeric cast maps SimpleObject (0) to None and
    /// Submission (2) to Project, and only Search (1) keeps its name.
    /// </summary>
    public enum ObjectTypeDto
    {
        SimpleObject,
        Search,
        Submission,
    }

    public enum OperationModeDto
    {
        /// <summary>
        /// Immediate is 0 and therefore the value of an unset OperationModeDto.
        /// </summary>
        Immediate,
        Confirm,
        Preview
    }

    public enum PermissionSubjectTypeDto
    {
        World,
        User,
        Group,
        Role,
    }

    [System.Flags]
    public enum PermissionsDto
    {
        /// <summary>
        /// Each member other than None is a single distinct bit, so permissions combine with |; for
        /// example View | EditAttributes is 0x3, and None (0) means no bit is set.
        /// </summary>
        None        = 0,
        View        = 0x00001,
        EditAttributes = 0x00002,
        SetCurrentVersion = 0x00004,
        CreateNewVersion = 0x00008,
        ChangeVersionNo = 0x00010,
        CreateNewRendition = 0x00020,
        Approve = 0x00040,
        Release = 0x00080,
        Lock = 0x00100,
        ChangeDocumentType = 0x00200,
        ChangeOwner = 0x00400,
        SetPermission = 0x00800,
        Delete = 0x01000,
        SetAnnotation = 0x02000,
        SetHyperlink = 0x04000,
        EditContent = 0x08000,
        CheckOut = 0x10000,
        ProcessAnnotation = 0x20000,
        Process = 0x40000,
        /// <summary>
        /// The highest bit is 0x80000, so all twenty flags together equal 0xFFFFF.
        /// </summary>
        ProcessHyperlink = 0x80000,
    }

    public enum SearchTypeDto
    {
        Persisted,
        Named,
        SubLevel,
        Root
    }

    public enum SimpleObjectTypeDto
    {
        Standard,
        TocTemplate,
        PageInsertTemplate,
        DocumentTemplate,
    }

    public enum StorageLocationDto
    {
        CDPool,
        FilePool,
        CMS,
    }

    public enum SubmissionTypeDto
    {
        Standard,
        Plan,
        Template,
    }

    public enum ViewTypeDto
    {
        Generic,
        DvoGrouped,
    }
}
