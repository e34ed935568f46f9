// Stands in for ServiceRequestException of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// a request that could not be sent or answered.
namespace Microsoft.Exchange.WebServices.Data;

public class ServiceRequestException : Exception
{
    public ServiceRequestException(string message) : base(message)
    {
    }
}
