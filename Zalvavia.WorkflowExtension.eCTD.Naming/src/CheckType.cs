/*
 * Naming check kinds with single-bit values; CheckNamingConventions compares the chosen kind by
 * Equals, one kind at a time.
 */
namespace Zalvavia.Workflow.Extension.eCTD.Naming
{
    internal enum CheckType
    {
        files = 1 << 0,
        extensions = 1 << 1,
        folders = 1 << 2,
        fullpath = 1 << 3,
        reuse = 1 << 4,
        foldersandfileswherenofilesareallowed = 1 << 5
    }
}
