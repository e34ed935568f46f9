// Stands in for BasePropertySet of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the base set of properties a PropertySet loads besides its listed ones.
namespace Microsoft.Exchange.WebServices.Data;

public enum BasePropertySet
{
    FirstClassProperties
}
