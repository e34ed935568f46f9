/*
 * Hands out repository connections from credentials and can close all of the open ones.
 */
namespace Zalvavia.Workflow.Connector;

public interface IConnectionManager
{
    IDocuBridge GetConnection
        (string user, string password, bool userLogon, bool useNewConnection, string baseAddressOverride, bool autoDetectUser = true);

    bool CloseConnections();
}
