/*
 * User-service client that resolves services, users and groups, and issues or revokes tokens;
 * Get<T> resolves by user id (default 0) or by token.
 */
using Zalvavia.UserInformation;

namespace Zalvavia.Workflow.Connector;

public interface IZalvaviaServiceClient
{
    T Get<T>(int userId = 0);
    T Get<T>(string userToken);
    User GetUser(string userName);
    User GetUser(int userId);
    Group GetGroup(string groupName);
    string GetToken(int userId);
    string GetToken(string userName, string password, string baseAddressOverride);
    void Logout(string userToken);
}
