// Stands in for PropertyDefinitionBase of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// names a property of an item by its EWS field URI.
namespace Microsoft.Exchange.WebServices.Data;

public class PropertyDefinitionBase
{
    internal PropertyDefinitionBase(string uri)
    {
        Uri = uri;
    }

    /// <summary>The EWS field URI, e.g. "item:Subject".</summary>
    public string Uri { get; }
}
