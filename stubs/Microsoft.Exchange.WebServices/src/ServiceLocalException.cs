// Stands in for ServiceLocalException of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// an error found before a request is sent.
namespace Microsoft.Exchange.WebServices.Data;

public class ServiceLocalException : Exception
{
    public ServiceLocalException(string message) : base(message)
    {
    }
}
