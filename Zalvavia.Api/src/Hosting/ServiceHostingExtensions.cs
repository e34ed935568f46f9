/*
 * Looks up hosts and services in the parsed servicehosts configuration and turns their endpoints
 * into URIs. GetHost and GetService each require exactly one match by case-insensitive name and
 * throw otherwise. The Try variants wrap them and hand back the exception instead of throwing.
 * GetServiceEndpointsOptions resolves one service's ports and certificates for one machine.
 * GetServiceUrls gathers a URI for every service on every host, preferring local endpoints only on
 * the current host.
 */
using System;
using System.Linq;
using Zalvavia.Api.Security;
using static System.Uri;

namespace Zalvavia.Api.Hosting;

public static class ServiceHostingExtensions
{
    /// <summary>
    /// An SSL endpoint uses the host's own certificate store when one is configured, otherwise
    /// systemCertificate, which may itself be null. A non-SSL endpoint gets no certificate. An
    /// endpoint missing from the configuration stays null.
    /// </summary>
    public static ServiceEndpointsOptions GetServiceEndpointsOptions(this ApiServiceHostingOptions hostingOptions, string serviceName, string? hostName = null, CertificateOptions? systemCertificate = null)
    {
        // Defaults to Environment.MachineName. A host or service that is not found, or is found
        // more than once, throws here; there is no fallback.
        var thisHost = hostingOptions.GetHost(hostName ?? Environment.MachineName);
        var thisService = thisHost.GetService(serviceName);

        return new ServiceEndpointsOptions
        {
            HostName = thisHost.Name,
            LocalEndpoint = thisService.LocalEndpoint is null ? null : new ServiceEndpointOptions
            {
                Port = thisService.LocalEndpoint.Port,
                SslCertificate = thisService.LocalEndpoint.Ssl
                    ? thisHost.LocalCertificate is null
                        ? systemCertificate
                        : new CertificateOptions
                        {
                            Store = thisHost.LocalCertificate
                        }
                    : null
            },
            PublicEndpoint = thisService.PublicEndpoint is null ? null : new ServiceEndpointOptions
            {
                Port = thisService.PublicEndpoint.Port,
                SslCertificate = thisService.PublicEndpoint.Ssl
                    ? thisHost.PublicCertificate is null
                        ? systemCertificate
                        : new CertificateOptions
                        {
                            Store = thisHost.PublicCertificate
                        }
                    : null
            }
        };
    }

    public static ServiceUrls GetServiceUrls(this ApiServiceHostingOptions options, string? hostName = null)
    {
        // The result is ignored. If the current machine has no unique entry, thisHost stays null,
        // no host equals it, and every service gets its public URI.
        options.TryGetHost(hostName ?? Environment.MachineName, out ApiServiceHostOptions? thisHost, out var _);

        var serviceUrls = new ServiceUrls();

        // A configuration without hosts yields an empty ServiceUrls.
        if (options.Hosts == null)
            return serviceUrls;
        var services = from host in options.Hosts
                       where host.Services != null
                       from service in host.Services
                       select new
                       {
                           service.Name,
                           Uri = service.GetUri(host.Name, host == thisHost)
                       };
        foreach (var s in services)
        {
            // Services that have no usable endpoint (GetUri returns null) are left out rather than
            // added with a null URI.
            if (s.Uri != null)
                serviceUrls.Add(s.Name, s.Uri);
        }

        return serviceUrls;
    }

    public static Uri GetUri(this ApiServiceOptions service, string hostName, bool preferLocal)
    {
        if (!preferLocal || service.LocalEndpoint == null)
        {
            var endpoint = service.PublicEndpoint;
            if (endpoint == null)
                return null;
            return endpoint.ToUri(hostName);
        }

        return service.LocalEndpoint.ToUri();
    }

    /// <summary>
    /// Port comes straight from the endpoint. UriBuilder omits it from the text when it is the
    /// scheme's default port.
    /// </summary>
    public static Uri ToUri(this ApiServiceEndpointOptions endPoint, string hostName = "localhost")
    {
        var scheme = endPoint.Ssl
            ? UriSchemeHttps
            : UriSchemeHttp;

        return new UriBuilder(scheme, hostName, endPoint.Port).Uri;
    }

    /// <summary>
    /// Returns false with the lookup's exception in error, and host set to null, instead of
    /// throwing.
    /// </summary>
    public static bool TryGetHost(this ApiServiceHostingOptions options, string name, out ApiServiceHostOptions host, out Exception error)
    {
        try
        {
            host = options.GetHost(name);
            error = null;
            return true;
        }
        catch (Exception e)
        {
            host = null;
            error = e;
            return false;
        }
    }

    /// <summary>
    /// A host matches when either its machine attribute or its name attribute equals the given
    /// name. If one entry matches by machine and another by name, the lookup counts as a duplicate
    /// and throws.
    /// </summary>
    public static ApiServiceHostOptions GetHost(this ApiServiceHostingOptions options, string name)
    {
        // Possibility 1: Match entry in XML by machine name
        // Possibility 2: Match entry in XML by host name
        var hosts = options.Hosts?
            .Where(h => name.Equals(h.MachineName, StringComparison.OrdinalIgnoreCase)
                        || name.Equals(h.Name, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        if (hosts == null || hosts.Length == 0)
            throw new Exception("Could not find host entry for '" + name + "' in servicehosts.xml");

        if (hosts.Length > 1)
            throw new Exception("Multiple entries for '" + name + "' in servicehosts.xml");

        return hosts[0];
    }

    /// <summary>
    /// Same pattern as TryGetHost: returns false and hands back the exception from GetService.
    /// </summary>
    public static bool TryGetService(this ApiServiceHostOptions host, string name, out ApiServiceOptions service, out Exception error)
    {
        try
        {
            service = host.GetService(name);
            error = null;
            return true;
        }
        catch (Exception e)
        {
            service = null;
            error = e;
            return false;
        }
    }

    public static ApiServiceOptions GetService(this ApiServiceHostOptions host, string name)
    {
        // A null Services array on the host is reported as "could not find", the same as having no
        // match.
        ArgumentNullException.ThrowIfNull(name);

        var services = host.Services?.Where(s =>
                name.Equals(s.Name, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        if (services == null || services.Length == 0)
            throw new Exception($"Could not find service entry '{name}' / host '{host.Name}' in servicehosts.xml");

        if (services.Length > 1)
            throw new Exception($"Multiple service entries '{name}' / host '{host.Name}' in servicehosts.xml");

        return services[0];
    }
}
