namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    using System;

    /// <summary>
    /// EditAttributes (2), Lock (256), SetPermission (2048) and Delete (4096) use the same bits as
    /// in ObjectPermissionsDto and VersionPermissionsDto.
    /// </summary>
    [Flags]
    public enum DocumentPermissionsDto
    {
        None = 0,

        #region Object

        /// <summary>
        /// Edit document attributes.
        /// </summary>
        EditAttributes = 1 << 1,

        /// <summary>
        /// (Un-)Lock the document.
        /// </summary>
        Lock = 1 << 8,

        /// <summary>
        /// Set permission on current version, other versions or content
        /// </summary>
        SetPermission = 1 << 11,

        /// <summary>
        /// Delete document (and all it's versions).
        /// </summary>
        Delete = 1 << 12,

        #endregion

        /// <summary>
        /// Create new document versions.
        /// </summary>
        CreateNewVersion = 1 << 3,

        /// <summary>
        /// Modify current document version.
        /// </summary>
        SetCurrentVersion = 1 << 2,

        /// <summary>
        /// Bit 10 (1024); bits 0 and 4 to 7 are unused in this enum.
        /// </summary>
        ChangeOwner = 1 << 10,

        /// <summary>
        /// Change Document type
        /// </summary>
        ChangeDocumentType = 1 << 9,
    }
}
