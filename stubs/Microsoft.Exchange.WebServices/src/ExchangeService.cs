// Stands in for ExchangeService of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// holds the endpoint and credentials; no Exchange server can be had, so every request fails with
// ServiceRequestException (and Autodiscover with AutodiscoverLocalException).
using System.Net;

namespace Microsoft.Exchange.WebServices.Data;

public class ExchangeService
{
    public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1)
    {
    }

    public ExchangeService(ExchangeVersion requestedServerVersion)
    {
    }

    public ICredentials Credentials { get; set; }

    public Uri Url { get; set; }

    /// <summary>Finds the EWS endpoint of <paramref name="emailAddress"/>'s mailbox.</summary>
    public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
    {
        throw new AutodiscoverLocalException($"The Autodiscover service couldn't be located for {emailAddress}.");
    }

    /// <summary>Sends an EWS request: this stand-in has no Exchange server to send it to.</summary>
    internal Task<T> Request<T>(string operation)
    {
        if (Url == null)
            throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
        throw new ServiceRequestException($"The request failed. {operation} could not be sent to {Url}: Exchange Web Services are not available in this build.");
    }
}
