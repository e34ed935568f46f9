/*
 * Registration helpers that connect a service to the shared platform: options backed by the config
 * container, typed HTTP clients to other services, a custom authentication scheme with a fallback
 * policy that requires an authenticated user, endpoint options for Kestrel, and a database
 * connection string. ConfigureZalvaviaServiceDefaults chains them together. Many registrations use
 * TryAdd or a duplicate check, so repeated calls keep the first registration.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;
using Zalvavia.Configuration.Secrets;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CoreServicesv1 = Zalvavia.CoreServices.API.SystemClient.v1;

namespace Zalvavia.Api.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection ConfigureZalvaviaServiceDefaults(this IServiceCollection services, string serviceName, string hostName = null)
    {
        // Runs first, so AddZalvaviaConfig swaps in the composite options factory and the host
        // name given here is the one captured for ServiceUrls.
        services.ConfigureZalvaviaSystemClient(hostName);
        services.ConfigureZalvaviaServiceEndpoints(serviceName, hostName);
        services.AddZalvaviaAuthentication();
        services.AddZalvaviaAuthorization();
        services.ConfigureZalvaviaDatabaseConnection();

        return services;
    }

    public static IServiceCollection ConfigureZalvaviaSystemClient(this IServiceCollection services, string hostName = null)
    {
        services.AddZalvaviaConfig();

        // Defaults to the machine name. The ServiceUrls factory below captures this value and is
        // added with TryAddSingleton, so the host name from the first call wins.
        hostName ??= System.Environment.MachineName;
        
        // Each options type read through the container needs its source registered;
        // AddConfigSource skips a source whose type name is already present.
        services.AddConfigSource(ApiServiceHostingOptions.ConfigSource);
        services.AddConfigSource(ExternalHostNameOptions.ConfigSource);
        services.AddConfigSource(SystemCertificateOptions.ConfigSource);
        services.AddConfigSource(InternalAccessTokenOptions.ConfigSource);
        services.AddConfigSource(ServiceRetryOptions.ConfigSource);

        services.AddZalvaviaHttpClient<IUserClaimProvider, UserClaimProvider>("CoreServices");

        // Service URLs are computed once, on first resolve, from the hosting options for this
        // host.
        services.TryAddSingleton<IOptions<ServiceUrls>>(provider => new OptionsWrapper<ServiceUrls>(provider.GetRequiredService<IOptions<ApiServiceHostingOptions>>().Value.GetServiceUrls(hostName)));

        services.TryAddSingleton<IInternalAccessTokenProvider, InternalAccessTokenProvider>();
        // Delegating handlers stay transient because the HTTP client factory needs a fresh
        // instance for each handler chain it builds.
        services.AddTransient<InternalAccessTokenHandler>();
        services.AddTransient<HttpRetryHandler>();

        services.TryAddSingleton<IImpersonatingAccessTokenProvider, ImpersonatingAccessTokenProvider>();

        return services;
    }

    public static IServiceCollection ConfigureZalvaviaServiceEndpoints(this IServiceCollection services, string serviceName, string hostName = null)
    {
        hostName ??= System.Environment.MachineName;

        // The factory runs lazily, so the certificate and hosting options are read from the
        // container on first use, for example when Kestrel is configured.
        services.TryAddSingleton<IOptions<ServiceEndpointsOptions>>(provider =>
        {
            var certificateOptions = provider.GetRequiredService<IOptions<SystemCertificateOptions>>().Value;

            var hostingEnvOptions = provider.GetRequiredService<IOptions<ApiServiceHostingOptions>>().Value;

            // In a container, the service gets only a public endpoint, named after the service, on
            // the fixed container port. HTTPS uses the system certificate only when the container
            // URL calls for SSL. LocalEndpoint stays null.
            if (ZalvaviaEnvironment.IsContainer)
            {
                return new OptionsWrapper<ServiceEndpointsOptions>(new ServiceEndpointsOptions
                {
                    HostName = serviceName,
                    PublicEndpoint = new ()
                    {
                        Port = ContainerServiceUrl.Port,
                        SslCertificate = ContainerServiceUrl.Ssl ? certificateOptions : null
                    }
                });
            }

            // Outside a container, the hosting options decide the endpoints for this service on
            // this host.
            return new OptionsWrapper<ServiceEndpointsOptions>(hostingEnvOptions.GetServiceEndpointsOptions(serviceName, hostName, certificateOptions));
        });

        return services;
    }

    public static IServiceCollection AddZalvaviaAuthentication(this IServiceCollection services)
    {
        // Typed clients for core services, for use by the authentication and session-validation
        // types registered below.
        services.AddZalvaviaHttpClient<CoreServicesv1.ISystemServicesClient, CoreServicesv1.SystemServicesClient>("CoreServices");
        services.AddZalvaviaHttpClient<IClosedSessionsProvider, ClosedSessionsProvider>("CoreServices");

        services.AddSingleton<IUserSessionValidator, UserSessionValidator>();
        services.AddSingleton<IInternalAccessTokenValidator, InternalAccessTokenValidator>();

        // This scheme name must match the one in the fallback policy in AddZalvaviaAuthorization.
        services.AddAuthentication("ZALVAVIA Authentication")
            .AddScheme<AuthenticationSchemeOptions, ZalvaviaAuthenticationHandler>("ZALVAVIA Authentication", null);

        return services;
    }

    public static IServiceCollection AddZalvaviaAuthorization(this IServiceCollection services)
    {
        services.AddAuthorization(options =>
        {
            // Endpoints with no authorization metadata of their own require a user authenticated
            // by this scheme.
            options.FallbackPolicy = new AuthorizationPolicyBuilder("ZALVAVIA Authentication")
                .RequireAuthenticatedUser()
                .Build();

        });

        return services;
    }

    public static IServiceCollection ConfigureZalvaviaDatabaseConnection(this IServiceCollection services)
    {
        services.AddConfigSource(DatabaseOptions.ConfigSource);
        // Copies the default connection from DatabaseOptions into a ConnectionStringSettings
        // options instance, then adjusts the string by provider name. Other providers pass through
        // unchanged.
        services.AddOptions<ConnectionStringSettings>()
            .Configure<IOptions<DatabaseOptions>>((css, options) =>
            {
                var connection = options.Value.DefaultConnection;

                css.Name = connection.Name;
                css.ProviderName = connection.Provider;
                css.ConnectionString = connection.ConnectionString;

                // Provider names are compared case-sensitively, so only the exact values
                // "Postgres" and "MsSql" are adjusted.
                if (css.ProviderName.Equals("Postgres"))
                {
                    var csb = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = css.ConnectionString };
                    
                    // Drops the "Use SSL Stream" key if it is present and sets the session time
                    // zone to UTC, overwriting any time zone already in the string.
                    csb.Remove("Use SSL Stream");
                    csb["Timezone"] = "UTC";

                    css.ConnectionString = csb.ConnectionString;
                }

                if (css.ProviderName.Equals("MsSql"))
                {
                    var csb = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = css.ConnectionString };
                    
                    // An explicit Encrypt value is kept; only a missing one is added as false.
                    if (!csb.ContainsKey("Encrypt"))
                    {
                        csb.Add("Encrypt", false);
                    }

                    css.ConnectionString = csb.ConnectionString;
                }
            });

        return services;
    }

    public static IHttpClientBuilder AddZalvaviaHttpClient<TClient, TImplementation>(this IServiceCollection services, string serviceName, System.Action<IServiceProvider, HttpClient> configureClient = null, bool fallbackToContainerUrl = false)
        where TClient : class
        where TImplementation : class, TClient
    {
        // In a container, or when fallbackToContainerUrl is set, a service missing from
        // ServiceUrls gets its container URL; otherwise the configured URL for the service name is
        // used.
        Uri GetBaseAddress(IServiceProvider serviceProvider)
        {
            var serviceUrls = serviceProvider.GetRequiredService<IOptions<ServiceUrls>>().Value;

            if ((ZalvaviaEnvironment.IsContainer || fallbackToContainerUrl) && !serviceUrls.Contains(serviceName))
            {
                return ContainerServiceUrl.Get(serviceName);
            }

            return serviceUrls[serviceName];
        }

        services.TryAddSingleton<IPrimaryHttpMessageHandlerFactory, PrimaryHttpMessageHandlerFactory>();

        // A second route to the same client: this factory receives the retry settings, the
        // impersonating token provider and a base address that is resolved only once, when the
        // factory itself is first resolved.
        services.AddSingleton<ISystemClientFactory<TClient>>(provider => new SystemClientFactory<TClient, TImplementation>(
            provider.GetRequiredService<IPrimaryHttpMessageHandlerFactory>(),
            provider.GetRequiredService<IOptions<ServiceRetryOptions>>(),
            provider.GetRequiredService<ILogger<HttpRetryHandler>>(),
            provider.GetRequiredService<IImpersonatingAccessTokenProvider>(),
            GetBaseAddress(provider)));

        // HttpRetryHandler is added first, so it is the outer handler and every retry passes
        // through InternalAccessTokenHandler again. The infinite handler lifetime keeps each
        // primary handler instead of letting the factory rotate it.
        return services
            .AddHttpClient<TClient, TImplementation>(
                typeof(TClient).FullName,
                (serviceProvider, client) =>
                {
                    client.BaseAddress = GetBaseAddress(serviceProvider);

                    configureClient?.Invoke(serviceProvider, client);
                })
            .AddHttpMessageHandler<HttpRetryHandler>()
            .AddHttpMessageHandler<InternalAccessTokenHandler>()
            .ConfigurePrimaryHttpMessageHandler(provider => provider.GetRequiredService<IPrimaryHttpMessageHandlerFactory>().CreateHandler())
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan);
    }

    public static IServiceCollection AddZalvaviaConfig(this IServiceCollection services)
    {
        services.TryAddSingleton<IConfigFileSystem>(provider =>
        {
            // Copying the certificate file into the current user store is a side effect of the
            // first resolve of the config file system.
            SystemCertificateOptions.CopyFileToCurrentUserStore();

            return ConfigFileSystemHelper.Create();
        });
        services.TryAddSingleton<ISecretService>(provider => SecretService.Create(provider.GetService<ILoggerFactory>()));
        // Lets consumers get the secret service lazily through a delegate instead of resolving it
        // up front.
        services.TryAddSingleton<Func<ISecretService>>(provider => () => provider.GetRequiredService<ISecretService>());

        services.TryAddSingleton<IConfigContainer, ConfigContainer>();

        // Removing first lets the composite factory replace the default one. AddOptions below uses
        // TryAdd, so it does not put the default factory back. The replacement is a singleton
        // rather than transient.
        services.RemoveAll(typeof(IOptionsFactory<>));
        services.AddSingleton(typeof(IOptionsFactory<>), typeof(CompositeOptionsFactory<>));
        // Registers a change token source for every options type; it fires only for types whose
        // source the container has.
        services.AddSingleton(typeof(IOptionsChangeTokenSource<>), typeof(ConfigSourceChangeTokenSource<>));

        services.AddOptions();
        
        return services;
    }
    
    public static IServiceCollection AddConfigSource(this IServiceCollection services, IConfigSource source)
    {
        // An instance registration with the same TypeName means this source is already present, so
        // the first one is kept and this one is ignored.
        if (services.Any(s =>
            {
                if (s.ServiceType == typeof(IConfigSource))
                {
                    if (s.ImplementationInstance is IConfigSource configSource)
                    {
                        return source.TypeName.Equals(configSource.TypeName);
                    }
                }

                return false;
            }))
        {
            return services;
        }

        // Registered under IConfigSource, which is the service type the duplicate check above
        // looks for.
        return services.AddSingleton(source);
    }

    public static IServiceCollection AddConfigSources(this IServiceCollection services, System.Collections.Generic.IEnumerable<IConfigSource> sources)
    {
        foreach (var source in sources)
        {
            services.AddConfigSource(source);
        }

        return services;
    }
    
    /// <summary>
    /// Exposes every named T in the container as IEnumerable&lt;T&gt;. The Select is lazy, so each
    /// enumeration calls Get again for every name.
    /// </summary>
    public static IServiceCollection AddConfigCollection<T>(this IServiceCollection services, ServiceLifetime lifeTime = ServiceLifetime.Transient)
    {
        services.Add(new ServiceDescriptor(typeof(System.Collections.Generic.IEnumerable<T>),
            provider =>
            {
                var container = provider.GetRequiredService<IConfigContainer>();

                return container.Find<T>().Select(name => container.Get<T>(name));
            }, lifeTime));
        
        return services;
    }
}
