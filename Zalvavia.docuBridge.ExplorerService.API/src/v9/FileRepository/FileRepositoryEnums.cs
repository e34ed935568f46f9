/*
 * Flag and mode enums for file-system items: their attributes, their kind as file or folder, and
 * how an item is fetched.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    [System.Flags]
    public enum FileAttributesDto
    {
        ReadOnly = 1,
        Hidden = 2,
        System = 4,
        Directory = 16,
        Archive = 32,
        Device = 64,
        Normal = 128,
        Temporary = 256,
        SparseFile = 512,
        ReparsePoint = 1024,
        Compressed = 2048,
        Offline = 4096,
        NotContentIndexed = 8192,
        Encrypted = 16384,
    }

    [System.Flags]
    public enum FileItemTypeDto
    {
        File = 1,
        Folder = 2,
        /// <summary>
        /// Equals File | Folder (1 | 2 = 3), so a HasFlag test for either bit succeeds on it.
        /// </summary>
        FileOrFolder = 3,
    }

    public enum GetItemModeDto
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member.
        /// </summary>
        List = 1,
        Content = 2
    }
}
