/*
 * Two connection modes with explicit values: User is 0, Service is 1.
 */
namespace Zalvavia.Workflow.Connector;

public enum ConnectMode
{
    User = 0,
    Service = 1
}
