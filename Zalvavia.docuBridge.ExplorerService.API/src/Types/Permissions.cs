namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Permission bits of a document, version or object, as the server stores them.
    /// </summary>
    [System.Flags]
    public enum Permissions
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for every value. Test real bits with a nonzero mask.
        /// </summary>
        None = 0,
        View = 0x00001,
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
        ProcessHyperlink = 0x80000,
        /// <summary>
        /// All sets every bit of a positive int, including bits above ProcessHyperlink that no
        /// member names.
        /// </summary>
        All = 0x7FFFFFFF
    }
}
