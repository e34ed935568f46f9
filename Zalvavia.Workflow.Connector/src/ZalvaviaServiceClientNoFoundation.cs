/*
 * Implements IZalvaviaServiceClient so that every client, user, group and token request throws
 * MissingFoundationException.
 */
using Zalvavia.UserInformation;
using Zalvavia.Workflow.Common.Exceptions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Connector
{
    public class ZalvaviaServiceClientNoFoundation : IZalvaviaServiceClient
    {
        public ZalvaviaServiceClientNoFoundation() { }

        public T Get<T>(int userId = 0) => throw new MissingFoundationException();

        public T Get<T>(string userToken) => throw new MissingFoundationException();

        public User GetUser(string userName) => throw new MissingFoundationException();

        public User GetUser(int userId) => throw new MissingFoundationException();

        public Group GetGroup(string groupName) => throw new MissingFoundationException();

        public string GetToken(int userId) => throw new MissingFoundationException();

        public string GetToken(string userName, string password, string baseAddressOverride) => throw new MissingFoundationException();

        /// <summary>
        /// Logout is the one member that does not throw: it does nothing, so a logout or cleanup
        /// path still completes.
        /// </summary>
        public void Logout(string userToken){}
    }
}
