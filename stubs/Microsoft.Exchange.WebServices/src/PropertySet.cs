// Stands in for PropertySet of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the properties to load.
namespace Microsoft.Exchange.WebServices.Data;

public class PropertySet : List<PropertyDefinitionBase>
{
    public PropertySet(params PropertyDefinitionBase[] additionalProperties) : base(additionalProperties)
    {
    }

    public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) : base(additionalProperties)
    {
    }
}
