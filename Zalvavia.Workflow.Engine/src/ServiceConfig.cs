/*
 * Registers the workflow engine's services in a dependency injection container. The engine context
 * is read once from the "EngineContext" setting and captured by the factories that need it:
 * configuration, localization and, through them, the configuration directory that is used. Nearly
 * all services are singletons shared by every engine, while the engine container itself is
 * transient. The factory-based registrations are only evaluated when a service is first resolved.
 */
namespace Zalvavia.Workflow.Engine;

using Configuration;
using Extensions;
using Licensing;
using Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Profiles.Readers;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Api.Extensions;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.StorageServices.API.Client.v5;
using Zalvavia.UserInformation;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.License;
using Zalvavia.Workflow.Engine.Reporting.ReportStorage;
using Zalvavia.Configuration;

/// <summary>
/// Provides extension methods for configuring engine services within an <see cref="IServiceCollection"/>.
/// </summary>
public static class ServiceConfig
{
    /// <summary>
    /// Read case-insensitively, so "liveengine" also matches; a missing or unrecognised value
    /// leaves the engine in Context.LiveEngine.
    /// </summary>
    private const string SettingEngineContext = "EngineContext";

    /// <summary>
    /// Configures engine services and dependencies within an <see cref="IServiceCollection"/>.
    /// </summary>
    /// <remarks>This method sets up various services required for the workflow engine, including logging,
    /// service clients, configuration providers, and profile readers. It ensures that all necessary dependencies are
    /// registered and properly configured.</remarks>
    public static void AddWorkflowEngine(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration, bool useUserConfiguration = false)
    {
        services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.AddLog4Net(new Log4NetProviderOptions
            {
                ExternalConfigurationSetup = true
            });
            // Trace is the lowest level, so every message reaches the log4net provider, and
            // filtering is left to its own configuration.
            loggingBuilder.SetMinimumLevel(LogLevel.Trace);
        });

        services.AddSingleton<ILogManager, LogManager>();
        services.AddSingleton<TimeProvider>(TimeProvider.System);
        services.AddZalvaviaConfig();

        // A missing key gives null, which TryParse rejects, so it also falls back to LiveEngine.
        if(!Enum.TryParse(configuration[SettingEngineContext], true, out Context engineContext))
            engineContext = Context.LiveEngine;

        if (useUserConfiguration)
        {
            // ActivatorUtilities injects the container's services and passes engineContext as the
            // extra constructor argument.
            services.AddSingleton<IUserConfiguration>(s => ActivatorUtilities.CreateInstance<UserConfiguration>(s, engineContext));
            // Resolves the IUserConfiguration singleton instead of creating another instance, so
            // both interfaces share one object.
            services.AddSingleton<Zalvavia.Workflow.Common.Configuration.IConfiguration>(s => s.GetRequiredService<IUserConfiguration>());
        }
        else
        {
            services.AddSingleton<Zalvavia.Workflow.Common.Configuration.IConfiguration>(s => ActivatorUtilities.CreateInstance<SystemXmlConfiguration>(s, engineContext));
        }

        // The options are bound from the "Extensions" section of the host configuration, not from
        // the engine's own IConfiguration.
        services.Configure<ExtensionLoadingOptions>(configuration.GetSection("Extensions"));

        services.ConfigureZalvaviaSystemClient(null);
        services.ConfigureZalvaviaDatabaseConnection();

        services.AddSingleton<IZalvaviaServiceClientFactory, ZalvaviaServiceClientFactory>();
        services.AddSingleton<ILockProvider, LockProvider>();
        services.AddSingleton<IWorkflowExtensionFactory, WorkflowWorkflowExtensionFactory>();
        services.AddSingleton<IBooleanEvaluator, BooleanEvaluator>();
        services.AddSingleton<IConditionEvaluator, ConditionEvaluator>();
        services.AddSingleton<ILicenseContainer, LicenseContainer>();
        services.AddSingleton<ILicense, License>();
        services.AddSingleton<IJobManagementClientFactory, JobManagementClientFactory>();

        services.AddSingleton<IPdfRenderer, PdfRenderer>();
        services.AddSingleton<API.IApiHostFactory, API.ApiHostFactory>();

        services.AddSingleton<IProfileReader, LegacyProfileReader>();

        services.AddSingleton<ZipUnzip>();
        services.AddSingleton<Reporting.IReportingFactory, Reporting.ReportingFactory>();
        services.AddSingleton<IReportStorageFactory, ReportStorageFactory>();

        // Transient, so each resolution builds a new EngineContainer, while the singletons it
        // depends on are shared.
        services.AddTransient<IEngineContainer, EngineContainer>();

        // Built lazily on first use, with the engine context captured from above.
        services.AddSingleton<ILocalization>(provider => CreateLocalization(provider.GetRequiredService<IConfigFileSystem>(), engineContext));

        // CoreServicesClient and the cached user information client both use the "CoreServices"
        // name.
        services.AddZalvaviaHttpClient<ICoreServicesClient, CoreServicesClient>(
            "CoreServices"
        );
        services.AddZalvaviaHttpClient<IUserInformation, Zalvavia.CoreServices.CachedUserInformationClient>(
            "CoreServices"
        );
        services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>(
            "JobManagementServices"
        );
        services.AddZalvaviaHttpClient<IStorageServicesClient, StorageServicesClient>(
            "StorageServices"
        );
    }

    /// <summary>
    /// Builds the resource directory as the context's base configuration directory plus
    /// "Resources". It matches files named with the given prefix and ".resources.resx" suffix, uses
    /// "en-US" as the default culture, and loads the "Extensions" and "General" sets before
    /// returning.
    /// </summary>
    private static ILocalization CreateLocalization(IConfigFileSystem cfs, Context context)
    {
        const string ResourcesPath = "Resources";

        var localizationSource = new ConfigFileSystemLocalizationSource(cfs, 
            Path.Combine(WorkflowEngineConfigurationConstants.ConfigBaseDirectoryNames[context], ResourcesPath),
            "ZALVAVIA.Automator.", ".resources.resx");
        Localization localization = new(localizationSource, "en-US");

        localization.Load("Extensions", "General");

        return localization;
    }
}
