/*
 * Hands out per-user clients for the core, job-management and storage services, by user id or by
 * user token. It does this through system client factories taken from the dependency-injection
 * container. Each of the three factories is resolved on first use and then reused, while user
 * information is resolved from the container on every call. GetRequiredService throws
 * InvalidOperationException for an unregistered service, so a missing registration shows up at
 * first use, not at construction.
 */
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.StorageServices.API.Client.v5;
using Zalvavia.UserInformation;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Engine;

public class ZalvaviaServiceClientFactory : IZalvaviaServiceClientFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Lazy<ISystemClientFactory<ICoreServicesClient>> _coreServicesFactory;
    private readonly Lazy<ISystemClientFactory<IJobManagementServicesClient>> _jobManagementServicesFactory;
    private readonly Lazy<ISystemClientFactory<IStorageServicesClient>> _storageServicesFactory;

    public ZalvaviaServiceClientFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Lazy built from a factory delegate uses the thread-safe execution-and-publication mode
        // by default, so concurrent first calls resolve the factory only once.
        _coreServicesFactory = new Lazy<ISystemClientFactory<ICoreServicesClient>>(() => _serviceProvider.GetRequiredService<ISystemClientFactory<ICoreServicesClient>>());
        _jobManagementServicesFactory = new Lazy<ISystemClientFactory<IJobManagementServicesClient>>(() => _serviceProvider.GetRequiredService<ISystemClientFactory<IJobManagementServicesClient>>());
        _storageServicesFactory = new Lazy<ISystemClientFactory<IStorageServicesClient>>(() => _serviceProvider.GetRequiredService<ISystemClientFactory<IStorageServicesClient>>());
    }

    public IUserInformation GetUserInformation()
    {
        // Resolved anew on each call, so the IUserInformation lifetime follows its container
        // registration.
        return _serviceProvider.GetRequiredService<IUserInformation>();
    }

    public ICoreServicesClient GetCoreServicesClient(int userId)
    {
        return _coreServicesFactory.Value.Create(userId);
    }

    public IJobManagementServicesClient CreateJobManagementServicesClient(int userId)
    {
        return _jobManagementServicesFactory.Value.Create(userId);
    }

    public IJobManagementServicesClient CreateJobManagementServicesClient(string userToken)
    {
        return _jobManagementServicesFactory.Value.Create(userToken);
    }

    public IStorageServicesClient CreateStorageServicesClient(int userId)
    {
        return _storageServicesFactory.Value.Create(userId);
    }

    public IStorageServicesClient CreateStorageServicesClient(string userToken)
    {
        return _storageServicesFactory.Value.Create(userToken);
    }
}
