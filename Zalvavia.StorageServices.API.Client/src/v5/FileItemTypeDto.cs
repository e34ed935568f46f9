/*
 * Item kinds File = 1, Folder = 2 and FileOrFolder = 3, given as the itemType filter.
 */
namespace Zalvavia.StorageServices.API.Client.v5
{
    public enum FileItemTypeDto
    {
        File = 1,
        Folder = 2,
        FileOrFolder = 3,
    }
}
