namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    using System;

    [Flags]
    public enum NodePermissionDto
    {
        None = 0,

        // since a directory node has only 2 permission flags there is no need for a dedicted View flag => View is equal to All
        View = 1 << 0,

        /// <summary>
        /// All equals View (1), so granting View grants every node permission.
        /// </summary>
        All = View
    }
}
