/*
 * Registers the connector's dependencies on an IServiceCollection and returns the same collection
 * so calls can be chained. A local config file system rooted at ZalvaviaConfigFolder.Path is added
 * first as a singleton, followed by the system client and database connection setup. Then comes
 * one HTTP client registration per client interface, each pairing an interface with its client
 * class and a service name. That name comes either from the class's ServiceName or from a literal
 * string.
 */
namespace Zalvavia.Workflow.Connector
{
    using Api.Extensions;
    using UserInformation;
    using Configuration;
    using docuBridge.ExplorerService.API.Client.Legacy.v1;
    using docuBridge.InfoBroker.API.Client.Legacy.v4;
    using docuBridge.SubmissionService.API.Client.Legacy.v1;
    using Zalvavia.SubmissionRepository.API.Client.v7;
    using Microsoft.Extensions.DependencyInjection;
    using Zalvavia.CoreServices.API.Client.v8;
    using CoreServices.API.AuthClient.v1;
    using Zalvavia.CoreServices;
    using Zalvavia.SubmissionValidationServices.API.Client.v6;
    using Zalvavia.JobManagementServices.API.Client.v5;
    using Zalvavia.StorageServices.API.Client.v5;

    public static class ConnectorServiceCollectionExtension
    {

        public static IServiceCollection ConfigureZalvaviaConnectorClients(this IServiceCollection services)
        {
            // The instance is created once here, at registration time, and every resolution of
            // IConfigFileSystem returns that same object.
            services.AddSingleton<IConfigFileSystem>(new LocalConfigFileSystem(ZalvaviaConfigFolder.Path));

            services.ConfigureZalvaviaSystemClient();

            services.ConfigureZalvaviaDatabaseConnection();

            services.AddZalvaviaHttpClient<IExplore, ExploreClient>(ExploreClient.ServiceName);

            services.AddZalvaviaHttpClient<IExploreAdmin, ExploreAdminClient>(ExploreAdminClient.ServiceName);

            // IAccess and IFileTransfer are both served by InfoBrokerClientREST under the same
            // service name, and the two submission interfaces below share SubmissionServiceClient
            // the same way.
            services.AddZalvaviaHttpClient<IAccess, InfoBrokerClientREST>(InfoBrokerClientREST.ServiceName);

            services.AddZalvaviaHttpClient<IFileTransfer, InfoBrokerClientREST>(InfoBrokerClientREST.ServiceName);

            services.AddZalvaviaHttpClient<ISubmissionService, SubmissionServiceClient>(SubmissionServiceClient.ServiceName);

            services.AddZalvaviaHttpClient<ISubmissionIOService, SubmissionServiceClient>(SubmissionServiceClient.ServiceName);

            services.AddZalvaviaHttpClient<ISubmissionRepositoryClient, SubmissionRepositoryClient>("SubmissionRepositoryService");

            // Four registrations use the "CoreServices" name with different client classes: core
            // services, authentication, cached user information and user settings.
            services.AddZalvaviaHttpClient<ICoreServicesClient, CoreServicesClient>("CoreServices");

            services.AddZalvaviaHttpClient<IAuthenticationServicesClient, AuthenticationServicesClient>("CoreServices");

            services.AddZalvaviaHttpClient<IUserInformation, CachedUserInformationClient>("CoreServices");

            services.AddZalvaviaHttpClient<ISubmissionValidationServicesClient, SubmissionValidationServicesClient>("SubmissionValidationServices");

            services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("JobManagementServices");

            services.AddZalvaviaHttpClient<IStorageServicesClient, StorageServicesClient>("StorageServices");

            services.AddZalvaviaHttpClient<IUserSettingsStore, UserSettingsClient>("CoreServices");

            return services;
        }
    }
}
