/*
 * Implements IConnectionManager without any connection at all: asking for one always throws
 * MissingFoundationException, while closing has nothing to release and reports success.
 */
using Zalvavia.Workflow.Common.Exceptions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Connector
{
    public class ConnectionManagerNoFoundation : IConnectionManager
    {
        public IDocuBridge GetConnection(string user, string password, bool userLogon, bool useNewConnection, string baseAddressOverride, bool autoDetectUser = true)
        {
            throw new MissingFoundationException();
        }

        public bool CloseConnections()
        {
            return true;
        }
    }
}
