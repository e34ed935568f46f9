/*
 * Shared connector helpers: base URL, database settings, authentication challenges and headers,
 * principal conversion, user UI settings, and generic service lookup through Get<T>.
 */
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Configuration;

namespace Zalvavia.Workflow.Connector;

public interface IFoundationConnector
{
    Uri GetWebBaseUrl();
    ConnectionStringSettings GetDbConnectionStringSettings();
    AuthenticationHeaderValue[] GetAuthenticationChallenges();
    string GetAuthHeader();
    (string name, string value) CreateAuthHeader(int userId);
    IAutomatorApiUser ConvertToAutomatorUser(IPrincipal principal);
    string GetUserUiSettings(string userId, string userName);
    T Get<T>();
}
