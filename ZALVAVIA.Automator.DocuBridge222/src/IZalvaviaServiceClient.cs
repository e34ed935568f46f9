/*
 * Contract for getting typed service clients, users, groups and login tokens, and for adding
 * authentication to an OWIN pipeline.
 */
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3;
using Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1;
using Zalvavia.CoreServices.API.AuthClient.v1;
using Zalvavia.CoreServices.API.Client.v6;
using Zalvavia.SubmissionRepository.API.Client.v4;
using Zalvavia.SubmissionValidationServices.API.Client.v5;
using Zalvavia.JobManagementServices.API.Client.v3;
using Zalvavia.StorageServices.API.Client.v2;
using Zalvavia.UserInformation;
using Owin;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public interface IZalvaviaServiceClient
    {
        /// <summary>
        /// Clients can be built either for a numeric user id or for a token returned by a login.
        /// </summary>
        T Get<T>(int userId);
        T Get<T>(string userToken);
        User GetUser(string userName);
        User GetUser(int userId);
        Group GetGroup(string groupName);
        string GetToken(int userId);
        /// <summary>
        /// Logs in with a name and password and returns a session token; a non-empty
        /// baseAddressOverride targets another host.
        /// </summary>
        string GetToken(string userName, string password, string baseAddressOverride);
        IAppBuilder ConfigureAuthentication(IAppBuilder builder);
        void Logout(string userToken);
    }
}
