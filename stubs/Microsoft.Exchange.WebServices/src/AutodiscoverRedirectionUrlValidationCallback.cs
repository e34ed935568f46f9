// Stands in for the Autodiscover redirection callback of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// decides whether a redirection URL may be followed.
namespace Microsoft.Exchange.WebServices.Data;

public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
