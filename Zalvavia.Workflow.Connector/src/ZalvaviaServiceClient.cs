/*
 * Hands out typed service clients for a user id or user token, logs users in and out, and
 * delegates user, group and impersonation-token lookups. GetInternal composes the two wrapper
 * types from other clients, reuses a per-token HttpClient when GetToken has registered one for a
 * base-address override, and otherwise asks the service provider for an ISystemClientFactory of
 * the requested type. The per-token HttpClient map is shared state guarded by a reader-writer
 * lock: lookups take the read lock, while login and logout take the write lock. A token obtained
 * with an override is removed from the map, and its HttpClient disposed, only by Logout.
 */
using System.Net;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices;
using Zalvavia.CoreServices.API.AuthClient.v1;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4;
using Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1;
using Zalvavia.StorageServices.API.Client.v5;
using Zalvavia.SubmissionRepository.API.Client.v7;
using Zalvavia.SubmissionValidationServices.API.Client.v6;
using Zalvavia.UserInformation;
using Zalvavia.Workflow.ServiceAbstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using AuthenticationServicesClient = Zalvavia.CoreServices.API.AuthClient.v1.AuthenticationServicesClient;
using SubmissionServiceClient = Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1.SubmissionServiceClient;
using ExploreAdminClient = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ExploreAdminClient;
using ExploreClient = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ExploreClient;
using IJobManagementServicesClient = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IJobManagementServicesClient;
using JobManagementServicesClient = Zalvavia.Workflow.ServiceAbstractions.JobManagementServicesClient;
using IJobManagementServicesApiClient = Zalvavia.JobManagementServices.API.Client.v5.IJobManagementServicesClient;
using JobManagementServicesApiClient = Zalvavia.JobManagementServices.API.Client.v5.JobManagementServicesClient;

namespace Zalvavia.Workflow.Connector
{
    public class ZalvaviaServiceClient : IZalvaviaServiceClient
    {
        private readonly IImpersonatingAccessTokenProvider _accessTokenProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ZalvaviaServiceClient> _logger;
        private readonly IUserInformation _userInformation;
        private readonly IOptions<ExternalHostNameOptions> _externalHostNameOptions;
        private readonly IOptions<UserInformationCacheOptions> _userInformationCacheOptions;
        private readonly ILogger<UserInformationClient> _userInformationClientLogger;

        /// <summary>
        /// Maps a user token to the cookie-carrying HttpClient it was obtained with; filled only by
        /// GetToken with an override and emptied only by Logout.
        /// </summary>
        private readonly Dictionary<string, HttpClient> _suiteExternalClients = [];
        private readonly ReaderWriterLockSlim _lock = new();

        public ZalvaviaServiceClient(ILogger<ZalvaviaServiceClient> logger,
            IOptions<ExternalHostNameOptions> externalHostNameOptions,
            IOptions<UserInformationCacheOptions> userInformationCacheOptions,
            ILogger<UserInformationClient> userInformationClientLogger,
            IImpersonatingAccessTokenProvider accessTokenProvider,
            IUserInformation userInformation,
            IServiceProvider serviceProvider)
        {
            _accessTokenProvider = accessTokenProvider;
            _serviceProvider = serviceProvider;
            _logger = logger;
            _externalHostNameOptions = externalHostNameOptions;
            _userInformationCacheOptions = userInformationCacheOptions;
            _userInformationClientLogger = userInformationClientLogger;
            _userInformation = userInformation;
        }

        /// <summary>
        /// Without a token the factory path creates the client for userId, 0 by default.
        /// </summary>
        public T Get<T>(int userId = 0)
        {
            return GetInternal<T>(null, userId);
        }

        public T Get<T>(string userToken)
        {
            // -1 marks the user id as unused; the token decides who the client acts for.
            return GetInternal<T>(userToken, -1);
        }

        private T GetInternal<T>(string userToken = null, int userId = -1)
        {
            object client = null;
            var requestedType = typeof(T);
            // Both wrapper types are built by recursive calls with the same token and user id, so
            // their inner clients follow the same rules as any other request.
            if (requestedType == typeof(IJobManagementServicesClient))
            {
                var jobManagementServicesClient = new JobManagementServicesClient(GetInternal<IJobManagementServicesApiClient>(userToken, userId), _userInformation, GetInternal<IStorageServices>(userToken, userId));
                client = jobManagementServicesClient;
            }
            else if (requestedType == typeof(IStorageServices))
            {
                var storageServicesClient = new Zalvavia.Workflow.ServiceAbstractions.StorageServices(GetInternal<IStorageServicesClient>(userToken, userId));
                client = storageServicesClient;
            }
            else if (userToken == null || !TryGetSuiteExternalClient(requestedType, userToken, out client))
            {
                if (_serviceProvider.GetService(typeof(ISystemClientFactory<T>)) is ISystemClientFactory<T> factory)
                {
                    // An empty token falls back to the user-id overload of the factory.
                    client = string.IsNullOrEmpty(userToken) ? factory.Create(userId, null) : factory.Create(userToken, null);
                }
            }

            // Reached when no factory is registered for T, or when the cached path found the token
            // but did not recognize the type.
            if (client == null)
            {
                throw new ArgumentException($"Unable to provide client for type '{requestedType.FullName}'.");
            }

            return (T)client;
        }

        private bool TryGetSuiteExternalClient(Type requestedType, string userToken, out object clientObject)
        {
            clientObject = null;

            // The read lock covers only the dictionary lookup; the client itself is built after
            // release, on the shared HttpClient.
            _lock.EnterReadLock();
            HttpClient httpClient;
            try
            {
                if (!_suiteExternalClients.TryGetValue(userToken, out httpClient))
                    return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }

            if (requestedType == typeof(IExplore))
            {
                clientObject = new ExploreClient(httpClient);
            }
            else if (requestedType == typeof(IExploreAdmin))
            {
                clientObject = new ExploreAdminClient(httpClient);
            }
            else if (requestedType == typeof(IAccess))
            {
                clientObject = new InfoBrokerClientREST(httpClient);
            }
            else if (requestedType == typeof(ISubmissionService) || requestedType == typeof(ISubmissionIOService))
            {
                clientObject = new SubmissionServiceClient(httpClient);
            }
            else if (requestedType == typeof(ISubmissionRepositoryClient))
            {
                clientObject = new SubmissionRepositoryClient(httpClient);
            }
            else if (requestedType == typeof(IFileTransfer))
            {
                clientObject = new InfoBrokerClientREST(httpClient);
            }
            else if (requestedType == typeof(ICoreServicesClient))
            {
                clientObject = new CoreServicesClient(httpClient);
            }
            else if (requestedType == typeof(IAuthenticationServicesClient))
            {
                clientObject = new AuthenticationServicesClient(httpClient);
            }
            else if (requestedType == typeof(IUserInformation))
            {
                clientObject = new CachedUserInformationClient(httpClient, _userInformationCacheOptions, _userInformationClientLogger);
            }
            else if (requestedType == typeof(ISubmissionValidationServicesClient))
            {
                clientObject = new SubmissionValidationServicesClient(httpClient);
            }
            else if (requestedType == typeof(IJobManagementServicesApiClient))
            {
                clientObject = new JobManagementServicesApiClient(httpClient);
            }
            else if (requestedType == typeof(IStorageServicesClient))
            {
                clientObject = new StorageServicesClient(httpClient);
            }
            else if (requestedType == typeof(IUserSettingsStore))
            {
                clientObject = new UserSettingsClient(httpClient);
            }

            // True once the token is found, even when the type matches no branch; clientObject is
            // then null and GetInternal throws instead of trying a factory.
            return true;
        }

        public User GetUser(string userName)
        {
            // User and group lookups go straight to the injected user information indexers.
            return _userInformation.Users[userName];
        }

        public User GetUser(int userId)
        {
            return _userInformation.Users[userId];
        }

        public Group GetGroup(string groupName)
        {
            return _userInformation.Groups[groupName];
        }

        public string GetToken(int userId)
        {
            // Impersonation tokens come from the injected provider and do not touch the HttpClient
            // map.
            return _accessTokenProvider.GetToken(userId);
        }

        public string GetToken(string userName, string password, string baseAddressOverride)
        {
            // The write lock makes logins run one at a time and keeps readers out while the map
            // may change.
            _lock.EnterWriteLock();
            try
            {
                var supplyOverride = !string.IsNullOrEmpty(baseAddressOverride);
                var cookieContainer = new CookieContainer();
                // The cookie container captures the session cookie the login sets. Without an
                // override the address is https on the configured external host name.
                var httpClient = new HttpClient(new HttpClientHandler() { CookieContainer = cookieContainer }) { BaseAddress = supplyOverride ? new Uri(baseAddressOverride) : new UriBuilder(Uri.UriSchemeHttps, _externalHostNameOptions.Value.HostName).Uri };
                var authClient = new AuthenticationServicesClient(httpClient);
                try
                {
                    authClient.BasicAuth_LoginAsync(new PasswordLoginDto() { UserName = userName, Password = password }).GetAwaiter().GetResult();
                }
                catch (ApiException<PreconditionFaultDto> exception)
                {
                    // A precondition fault from the login is rethrown with the user name and the
                    // server's message.
                    throw new Exception($"Unable to login user '{userName}' because: {exception.Result.Message}", exception);
                }

                foreach (Cookie cookie in cookieContainer.GetCookies(httpClient.BaseAddress))
                {
                    // The token is the value of the zalvavia_user cookie set by the login response.
                    if (cookie.Name == "zalvavia_user")
                    {
                        var userToken = cookie.Value;
                        // Only the override client is kept for later calls with this token;
                        // without an override the token is returned and later calls go through the
                        // factory.
                        if (supplyOverride)
                        {
                            _suiteExternalClients[userToken] = httpClient;
                        }
                        return userToken;
                    }
                }
                // Reached when login succeeded but no zalvavia_user cookie came back for the base
                // address.
                throw new Exception("Unable to extract auth cookie from response.");
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Logout(string userToken)
        {
            // The logout call is made before the cached client is removed, because with a
            // registered override this auth client runs on that same HttpClient.
            var authClient = Get<IAuthenticationServicesClient>(userToken);
            try
            {
                authClient.Session_LogoutAsync().GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                // A failed server-side logout is only logged at debug level, so the local cleanup
                // below still runs.
                _logger.LogDebug(exception, "Unable to logout session.");
            }

            _lock.EnterWriteLock();
            try
            {
                // A null token, or one without a cached client, leaves the map unchanged.
                if (userToken != null && _suiteExternalClients.Remove(userToken, out var httpClient))
                {
                    httpClient.Dispose();
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
