/*
 * A memberless type that RecycleBin_GetRemovedItemsAsync returns in a collection.
 */
namespace Zalvavia.StorageServices.API.Client.v5
{
    public class RemovedItemDto
    {
    }
}
