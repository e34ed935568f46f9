// Stands in for FindItemsResults of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the items that a search found.
namespace Microsoft.Exchange.WebServices.Data;

public class FindItemsResults<TItem> : List<TItem>
{
}
