namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    using System;

    /// <summary>
    /// Bits 1, 8, 11 and 12 match the object-level permission enums.
    /// </summary>
    [Flags]
    public enum VersionPermissionsDto
    {
        None = 0,

        EditAttributes = 1 << 1,

        /// <summary>
        /// (Un-)Lock the version.
        /// </summary>
        Lock = 1 << 8,

        /// <summary>
        /// Set permission on version or content.
        /// </summary>
        SetPermission = 1 << 11,

        /// <summary>
        /// Delete version
        /// </summary>
        Delete = 1 << 12,

        /// <summary>
        /// Create new rendition.
        /// </summary>
        CreateNewRendition = 1 << 5,

        /// <summary>
        /// Change version number.
        /// </summary>
        ChangeVersionNo = 1 << 4,
    }
}
