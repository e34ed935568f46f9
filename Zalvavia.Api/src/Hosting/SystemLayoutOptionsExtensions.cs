/*
 * Generates the servicehosts host list from the system layout and the known API services,
 * replacing any hosts already in the hosting options. The primary server gets every service not
 * excluded, with consecutive local ports and, when extension servers exist, consecutive public SSL
 * ports. Each extension server gets one JobRunnerServices public endpoint. A configured gateway
 * receiver becomes its own host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Zalvavia.Api.Hosting;

public static class SystemLayoutOptionsExtensions
{
    private const string JobRunnerServiceName = "JobRunnerServices";
    private const string GatewayReceiverName = "GatewayReceiver";

    /// <summary>
    /// hostingOptions is changed in place; the method never assigns a new instance to it.
    /// </summary>
    public static bool RegenerateServiceHosts(
        this SystemLayoutOptions sysLayoutOptions,
        ref ApiServiceHostingOptions hostingOptions,
        IEnumerable<ServiceApiRouteSettings> serviceRoutes)
    {
        // Returns false with no changes when hostingOptions is null or AutoGenerate is not true.
        // The argument checks come after, so a null layout with AutoGenerate off still returns
        // false.
        if (hostingOptions?.AutoGenerate != true)
            return false;
        if (sysLayoutOptions == null)
            throw new ArgumentNullException(nameof(sysLayoutOptions));
        if (serviceRoutes == null)
            throw new ArgumentNullException(nameof(serviceRoutes));

        var hostName = Dns.GetHostName();

        // An empty external host name in the layout falls back to the DNS host name.
        hostingOptions.ExternalHostName = string.IsNullOrEmpty(sysLayoutOptions.ExternalHostName)
            ? hostName
            : sysLayoutOptions.ExternalHostName;

        var ignoreRoutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrEmpty(sysLayoutOptions.ExternalGatewayReceiver.HostName))
            ignoreRoutes.Add(GatewayReceiverName);

        var hasExtensionServers = sysLayoutOptions.ExtensionServers.Servers.Any();
        // Both operands are always evaluated. The exclusion applies only when UsePrimary is false
        // and extension servers exist.
        if (!sysLayoutOptions.ExtensionServers.UsePrimary & hasExtensionServers)
            ignoreRoutes.Add(JobRunnerServiceName);

        var hosts = new List<ApiServiceHostOptions>
        {
            new ApiServiceHostOptions
            {
                Name = string.IsNullOrEmpty(sysLayoutOptions.PrimaryServer.HostName)
                    ? hostName
                    : sysLayoutOptions.PrimaryServer.HostName,
                MachineName = string.IsNullOrEmpty(sysLayoutOptions.PrimaryServer.MachineName)
                    ? Environment.MachineName
                    : sysLayoutOptions.PrimaryServer.MachineName,
                Services = serviceRoutes.Where(r => !ignoreRoutes.Contains(r.Name))
                    .Select((r, i) =>
                    {
                        return new ApiServiceOptions
                        {
                            Name = r.Name,
                            LocalEndpoint = new ApiServiceEndpointOptions
                            {
                                Port = sysLayoutOptions.TcpBasePorts.Local + i
                            },
                            PublicEndpoint = hasExtensionServers ? new ApiServiceEndpointOptions
                            {
                                Port = sysLayoutOptions.TcpBasePorts.Public + i,
                                Ssl = true
                            } : null
                        };
                    })
                    .OrderBy(s => s.Name)
                    .ToArray()
            }
        };

        // Every extension server gets the same public base port with ssl and no local endpoint.
        // Its host and machine names may be null.
        hosts.AddRange(sysLayoutOptions.ExtensionServers.Servers
            .Select(server =>
            {
                return new ApiServiceHostOptions {
                    Name = server.HostName,
                    MachineName = server.MachineName,
                    Services = new[] {
                        new ApiServiceOptions
                        {
                            Name = JobRunnerServiceName,
                            PublicEndpoint = new ApiServiceEndpointOptions
                            {
                                Port = sysLayoutOptions.TcpBasePorts.Public,
                                Ssl = true
                            }
                        }
                    } };
            }));

        // The gateway host has no machine name, so GetHost can only match it by name.
        if (!string.IsNullOrEmpty(sysLayoutOptions.ExternalGatewayReceiver.HostName))
            hosts.Add(new ApiServiceHostOptions {
                Name = sysLayoutOptions.ExternalGatewayReceiver.HostName,
                Services = new[] {
                    new ApiServiceOptions
                    {
                        Name = GatewayReceiverName,
                        PublicEndpoint = new ApiServiceEndpointOptions
                        {
                            Port = sysLayoutOptions.ExternalGatewayReceiver.Port,
                            Ssl = sysLayoutOptions.ExternalGatewayReceiver.Ssl
                        }
                    }
                }
            });

        // Replaces whatever Hosts were loaded before.
        hostingOptions.Hosts = hosts.ToArray();

        return true;
    }
}
