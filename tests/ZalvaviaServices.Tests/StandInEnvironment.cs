using Microsoft.Extensions.DependencyInjection;
using Zalvavia.Api.Extensions;
using Zalvavia.Configuration;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.Testing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaviaServices.Tests;

/// <summary>
/// Made once per process because the config root (ZALVAVIA_CONFIG) is read once: a config root with
/// the shipped schemas and the stand-in's settings, the stand-in, and the clients registered as the programs
/// register them (system client, one typed client per service found through servicehosts.xml).
/// </summary>
internal static class StandInEnvironment
{
    public static readonly ServicesStandIn StandIn;
    public static readonly ServiceProvider Services;

    static StandInEnvironment()
    {
        var root = Directory.CreateTempSubdirectory("zalvavia-services-tests-").FullName;
        Environment.SetEnvironmentVariable(ZalvaviaConfigFolder.EnvironmentVariableName, root);
        var schemas = Directory.CreateDirectory(Path.Combine(root, "Foundation", "Schemas")).FullName;
        foreach (var schema in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "config", "Foundation", "Schemas")))
            File.Copy(schema, Path.Combine(schemas, Path.GetFileName(schema)));
        StandIn = new ServicesStandIn(root);
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureZalvaviaSystemClient();
        services.AddZalvaviaHttpClient<ICoreServicesClient, CoreServicesClient>("CoreServices");
        services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("JobManagementServices");
        services.AddZalvaviaHttpClient<IExplore, ExploreClient>(ExploreClient.ServiceName);
        services.AddZalvaviaHttpClient<IAccess, InfoBrokerClientREST>(InfoBrokerClientREST.ServiceName);
        services.AddZalvaviaHttpClient<IFileTransfer, InfoBrokerClientREST>(InfoBrokerClientREST.ServiceName);
        Services = services.BuildServiceProvider();
    }

    /// <summary>A client of the service acting for the user, with the internal token the product makes.</summary>
    public static T Client<T>(int userId) => Services.GetRequiredService<Zalvavia.Api.Security.ISystemClientFactory<T>>().Create(userId);
}
