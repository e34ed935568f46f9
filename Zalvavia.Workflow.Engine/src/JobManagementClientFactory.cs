/*
 * Builds a job-management client for one user, bundled with user information and a wrapped storage
 * client, from a user id, a user name or a user token. If all three arguments are null, user id 0
 * is used. A token, when given, takes precedence over the id for both service clients. A name is
 * looked up only when both the token and the id are null.
 */
using Zalvavia.UserInformation;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.ServiceAbstractions;

namespace Zalvavia.Workflow.Engine;

public class JobManagementClientFactory : IJobManagementClientFactory
{
    private readonly IZalvaviaServiceClientFactory _zalvaviaServiceClientFactory;

    public JobManagementClientFactory(IZalvaviaServiceClientFactory zalvaviaServiceClientFactory)
    {
        _zalvaviaServiceClientFactory = zalvaviaServiceClientFactory;
    }

    public IJobManagementServicesClient GetJobManagementServicesClient(int? userId = 0, string? userName = null, string? userToken = null)
    {
        var userInformation = _zalvaviaServiceClientFactory.GetUserInformation();

        if (userId == null && userName == null && userToken == null)
        {
            userId = 0;
        }

        if (userToken == null && userId == null)
        {
            // This lookup is reached only when the name is the sole identifier, because the
            // all-null case already set userId to 0. Callers must pass userId as null explicitly,
            // since its default is 0.
            var user = userInformation.Users[userName!];
            if (user == null)
            {
                throw new ArgumentException($"Unknown user '{userName}'.", nameof(userName));
            }

            userId = user.Id;
        }

        var client = userToken == null
            ? _zalvaviaServiceClientFactory.CreateJobManagementServicesClient(userId!.Value)
            : _zalvaviaServiceClientFactory.CreateJobManagementServicesClient(userToken);

        var storage = userToken == null
            ? _zalvaviaServiceClientFactory.CreateStorageServicesClient(userId!.Value)
            : _zalvaviaServiceClientFactory.CreateStorageServicesClient(userToken);

        return new JobManagementServicesClient(client, userInformation, new ServiceAbstractions.StorageServices(storage));
    }
}
