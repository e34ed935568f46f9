/*
 * Configures Kestrel from the ServiceEndpointsOptions in DI. It listens on a loopback endpoint and
 * on a public endpoint, each only when set, and enables HTTPS only where a certificate is given. A
 * caller's extra Kestrel setup runs last.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;

namespace Zalvavia.Api.Extensions;

public static class WebHostBuilderExtensions
{
    public static IWebHostBuilder UseAndConfigureKestrel(this IWebHostBuilder hostBuilder, System.Action<KestrelServerOptions> configureKestrel = null)
    {
       // UseUrls with no arguments clears the configured URLs, so the Listen calls below decide
       // the endpoints.
       return hostBuilder
            .UseUrls()
            .UseKestrel(options =>
            {
                // The endpoint options are read from the application's service provider when
                // Kestrel applies this callback, which runs the lazy endpoint options factory.
                var services = options.ApplicationServices;

                var serviceOptions = services.GetRequiredService<IOptions<ServiceEndpointsOptions>>().Value;

                if (serviceOptions.LocalEndpoint != null)
                {
                    // The loopback listener is reachable only from this machine; in a container
                    // the options leave LocalEndpoint null, so this listener is skipped there.
                    options.ListenLocalhost(serviceOptions.LocalEndpoint.Port, listenOptions =>
                    {
                        if (serviceOptions.LocalEndpoint.SslCertificate != null)
                        {
                            listenOptions.UseHttps(serviceOptions.LocalEndpoint.SslCertificate.LoadCertificate());
                        }
                    });
                }

                if (serviceOptions.PublicEndpoint != null)
                {
                    options.ListenAnyIP(serviceOptions.PublicEndpoint.Port, listenOptions =>
                    {
                        if (serviceOptions.PublicEndpoint.SslCertificate != null)
                        {
                            listenOptions.UseHttps(serviceOptions.PublicEndpoint.SslCertificate.LoadCertificate());
                        }
                    });
                }

                // Runs after the endpoints above, so the caller can add listeners or change server
                // limits.
                configureKestrel?.Invoke(options);
            });
    }
}
