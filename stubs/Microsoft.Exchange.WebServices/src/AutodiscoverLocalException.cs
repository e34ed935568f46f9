// Stands in for AutodiscoverLocalException of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// Autodiscover could not find the endpoint.
namespace Microsoft.Exchange.WebServices.Data;

public class AutodiscoverLocalException : ServiceLocalException
{
    public AutodiscoverLocalException(string message) : base(message)
    {
    }
}
