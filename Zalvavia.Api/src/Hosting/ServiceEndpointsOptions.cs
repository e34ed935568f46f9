/*
 * Resolved endpoint settings for one service on one host. A null endpoint means there is none, and
 * a null certificate makes GetUri choose http.
 */
using Zalvavia.Api.Security;

namespace Zalvavia.Api.Hosting;

public class ServiceEndpointsOptions
{
    public string HostName { get; set; }

    public ServiceEndpointOptions LocalEndpoint { get; set; }

    public ServiceEndpointOptions PublicEndpoint { get; set; }
}

public class ServiceEndpointOptions
{
    public int Port { get; set; }

    public CertificateOptions SslCertificate { get; set; }
}
