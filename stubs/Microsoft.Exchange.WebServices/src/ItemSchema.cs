// Stands in for ItemSchema of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the item properties that ReadCalendarAction asks for.
namespace Microsoft.Exchange.WebServices.Data;

public class ItemSchema
{
    public static readonly PropertyDefinitionBase Id = new("item:ItemId");
    public static readonly PropertyDefinitionBase Subject = new("item:Subject");
    public static readonly PropertyDefinitionBase TextBody = new("item:TextBody");
}
