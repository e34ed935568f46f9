/*
 * Supplies user information and service clients; job management and storage clients can be created
 * from an int user id or a token string, core services only from a user id.
 */
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.StorageServices.API.Client.v5;
using Zalvavia.UserInformation;

namespace Zalvavia.Workflow.Engine;

public interface IZalvaviaServiceClientFactory
{
    IUserInformation GetUserInformation();

    ICoreServicesClient GetCoreServicesClient(int userId);

    IJobManagementServicesClient CreateJobManagementServicesClient(int userId);

    IJobManagementServicesClient CreateJobManagementServicesClient(string userToken);

    IStorageServicesClient CreateStorageServicesClient(int userId);

    IStorageServicesClient CreateStorageServicesClient(string userToken);
}
