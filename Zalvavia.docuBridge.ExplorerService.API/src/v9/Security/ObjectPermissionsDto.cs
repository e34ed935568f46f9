namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    using System;

    [Flags]
    public enum ObjectPermissionsDto
    {
        None = 0,

        EditAttributes = 1 << 1,

        /// <summary>
        /// (Un-)Lock the object.
        /// </summary>
        Lock = 1 << 8,

        /// <summary>
        /// Set permission on object.
        /// </summary>
        SetPermission = 1 << 11,

        /// <summary>
        /// Delete object.
        /// </summary>
        Delete = 1 << 12,

        /// <summary>
        /// View Object.
        /// </summary>
        View = 1 << 0,

        /// <summary>
        /// Change a main file.
        /// </summary>
        EditContent = 1 << 15,

        /// <summary>
        /// Set annotation
        /// </summary>
        SetAnnotation = 1 << 13,
        /// <summary>
        /// SetAnnotation shifted by 4 gives 1 &lt;&lt; 17 = 131072, above every other flag here.
        /// </summary>
        ProcessAnnotation = SetAnnotation << 4,

        /// <summary>
        /// Add hyperlink to object.
        /// </summary>
        SetHyperlink = 1 << 14,
        /// <summary>
        /// SetHyperlink shifted by 5 gives 1 &lt;&lt; 19 = 524288, so it does not collide with
        /// ProcessAnnotation (131072).
        /// </summary>
        ProcessHyperlink = SetHyperlink << 5,
    }
}
