/*
 * Returns a job management client, or null, for an optional user.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine;

public interface IJobManagementClientFactory
{
    IJobManagementServicesClient? GetJobManagementServicesClient(int? userId = 0, string? userName = null, string? userToken = null);
}
