/*
 * Builds an endpoint's URI: https when it has an SSL certificate, http otherwise, using the given
 * host (default localhost) and the endpoint's port.
 */
using System;
using static System.Uri;

namespace Zalvavia.Api.Hosting;

public static class ServiceEndpointOptionsExtensions
{
    public static Uri GetUri(this ServiceEndpointOptions options, string hostName = "localhost")
    {
        var scheme = options.SslCertificate != null
            ? UriSchemeHttps
            : UriSchemeHttp;

        return new UriBuilder(scheme, hostName, options.Port).Uri;
    }
}
