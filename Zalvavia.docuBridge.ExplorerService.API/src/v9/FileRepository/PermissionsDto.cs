/*
 * Bit-flag file repository permissions, each a single bit, combined with bitwise OR.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    using System;

    [Flags]
    public enum PermissionsDto
    {
        None = 0,
        List = 1,
        Rename = 1 << 1,
        Download = 1 << 2,
        CreateDirectory = 1 << 3,
        Upload = 1 << 4,
        Delete = 1 << 5,

        /// <summary>
        /// All sets bits 0 to 30, which covers every defined flag.
        /// </summary>
        All = int.MaxValue,
    }
}
