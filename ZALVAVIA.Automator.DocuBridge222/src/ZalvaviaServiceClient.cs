/*
 * Builds typed API clients on top of HttpClients and manages login tokens for them. GetInternal
 * picks a concrete client by the requested interface and gets its HttpClient from GetClient.
 * GetClient uses the system factory keyed by user id when there is no token, or a per-token client
 * otherwise. GetToken logs in through a cookie container, and for external hosts stores the
 * resulting HttpClient by token under a reader-writer lock, so later token-based Get calls reuse
 * it. StorageServices caches storage locations for one minute to turn local paths into
 * "locationId/relative" paths. UserSettingsClient wraps the CoreServices user-settings calls as
 * blocking methods.
 */
using Castle.Windsor;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;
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
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Zalvavia.CoreServices.ClientExtensions;
using Zalvavia.docuBridge.ExplorerService.API.Contracts;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public class ZalvaviaServiceClient : IZalvaviaServiceClient
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ZalvaviaServiceClient>);
        private readonly Zalvavia.Api.SystemClient.ISystemHttpClientFactory _systemClientFactory;
        private readonly IInternalAccessTokenProvider _accessTokenProvider;
        private readonly ZalvaviaAuthenticationOptions _zalvaviaAuthenticationOptions;
        private static ILog Logger => LoggerLazy.Value;
        private readonly IUserInformation _userInformation;
        /// <summary>
        /// Maps a token from an external login in GetToken to the HttpClient holding that session's
        /// cookies; reads and writes go through _lock, and Logout does not remove entries.
        /// </summary>
        private readonly Dictionary<string, HttpClient> _suiteExternalClients = new Dictionary<string, HttpClient>();
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        public ZalvaviaServiceClient(
            Zalvavia.Api.SystemClient.ISystemHttpClientFactory systemClientFactory,
            InternalAccessTokenOptions accessTokenOptions, ZalvaviaAuthenticationOptions zalvaviaAuthenticationOptions)
        {
            _systemClientFactory = systemClientFactory;
            // Token lookups by user id use a CoreServices system client created for user id 0 to
            // resolve claims.
            _accessTokenProvider = new ImpersonatingAccessTokenProvider(accessTokenOptions,
                new UserClaimProvider(_systemClientFactory.CreateClient("CoreServices", 0)));
            _zalvaviaAuthenticationOptions = zalvaviaAuthenticationOptions;
            // Must come after _systemClientFactory is assigned, because GetInternal reaches
            // GetClient; the IUserInformation branch does not read _userInformation, so the field
            // can still be null at this point.
            _userInformation = Get<IUserInformation>();
        }
        public T Get<T>(int userId = 0)
        {
            // A null token sends GetClient to the system factory with this user id.
            return GetInternal<T>(null, userId);
        }
        public T Get<T>(string userToken)
        {
            // userId keeps its default of -1 here, which is what GetClient passes to the factory
            // if userToken is null.
            return GetInternal<T>(userToken);
        }
        /// <summary>
        /// Each call builds a new client object, so nothing is shared between calls except cached
        /// external HttpClients; an unknown T throws ArgumentException.
        /// </summary>
        private T GetInternal<T>(string userToken = null, int userId = -1)
        {
            object client = null;
            if (typeof(T) == typeof(IExplore))
            {
                client = new ExploreClient(GetClient(ExploreClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(IExploreAdmin))
            {
                client = new ExploreAdminClient(GetClient(ExploreAdminClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(IAccess))
            {
                // IAccess and IFileTransfer both resolve to an InfoBrokerClientREST; only the cast
                // at the end differs.
                client = new InfoBrokerClientREST(GetClient(InfoBrokerClientREST.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionService) || typeof(T) == typeof(ISubmissionIOService))
            {
                client = new SubmissionServiceClient(GetClient(SubmissionServiceClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionRepositoryClient))
            {
                client = new SubmissionRepositoryClient(GetClient("SubmissionRepositoryService", userToken, userId));
            }
            else if (typeof(T) == typeof(IFileTransfer))
            {
                client = new InfoBrokerClientREST(GetClient(InfoBrokerClientREST.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ICoreServicesClient))
            {
                client = new Zalvavia.CoreServices.API.Client.v6.CoreServicesClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IAuthenticationServicesClient))
            {
                client = new AuthenticationServicesClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IUserInformation))
            {
                client = new Zalvavia.CoreServices.CachedUserInformationClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionValidationServicesClient))
            {
                client = new SubmissionValidationServicesClient(GetClient("SubmissionValidationServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IJobManagementServicesClient))
            {
                // The wrapping job client also gets the user information cached at construction
                // and a StorageServices built recursively for the same token or user id.
                client = new JobManagementServicesClient(
                    new Zalvavia.JobManagementServices.API.Client.v3.JobManagementServicesClient(GetClient("JobManagementServices", userToken, userId)),
                    _userInformation,
                    GetInternal<IStorageServices>(userToken, userId));
            }
            else if (typeof(T) == typeof(Zalvavia.JobManagementServices.API.Client.v3.IJobManagementServicesClient))
            {
                client = new Zalvavia.JobManagementServices.API.Client.v3.JobManagementServicesClient(GetClient("JobManagementServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IStorageServicesClient))
            {
                client = new StorageServicesClient(GetClient("StorageServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IStorageServices))
            {
                // A new StorageServices is made on every request, so its one-minute location cache
                // lives only as long as that returned object.
                client = new StorageServices(GetInternal<IStorageServicesClient>(userToken, userId));
            }
            else if (typeof(T) == typeof(IUserSettingsStore))
            {
                client = new UserSettingsClient(GetClient("CoreServices", userToken, userId));
            }
            if (client == null)
                throw new ArgumentException($"Unable to provide client for type '{typeof(T).FullName}'.");

            // The cast cannot fail for the types listed above, because each branch builds a class
            // of the requested kind.
            return (T)client;
        }
        /// <summary>
        /// A cached external client is returned whatever serviceName is asked for, since it points
        /// at the host given in GetToken; tokens with no cached client get a fresh factory client.
        /// </summary>
        private HttpClient GetClient(string serviceName, string userToken, int userId)
        {
            if (userToken == null)
                return _systemClientFactory.CreateClient(serviceName, userId);

            // The read lock lets many lookups run at once while keeping them out while GetToken is
            // adding an entry.
            _lock.EnterReadLock();
            try
            {
                return _suiteExternalClients.TryGetValue(userToken, out var existingClient) ? existingClient : _systemClientFactory.CreateClient(serviceName, userToken);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
        public User GetUser(string userName)
        {
            // Lookups go through the IUserInformation client made in the constructor, which serves
            // every token and user.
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
            return _accessTokenProvider.GetToken(userId);
        }
        public string GetToken(string userName, string password, string baseAddressOverride)
        {
            // The write lock is held for the whole blocking login, so logins run one at a time and
            // token-based GetClient calls wait until it finishes.
            _lock.EnterWriteLock();
            try
            {
                bool isExternal = !string.IsNullOrEmpty(baseAddressOverride);
                var cookieContainer = new CookieContainer();
                var httpClient = new HttpClient(new HttpClientHandler { CookieContainer = cookieContainer })
                {
                    BaseAddress = isExternal ? new Uri(baseAddressOverride) : new UriBuilder(Uri.UriSchemeHttps, SystemConfiguration.Current.GetExternalHostNameOptions().HostName).Uri
                };
                var client = new AuthenticationServicesClient(httpClient);

                try
                {
                    // The login result is not read; success is judged only by the session cookie
                    // collected below.
                    client.BasicAuth_LoginAsync(new PasswordLoginDto { UserName = userName, Password = password }, null).GetAwaiter().GetResult();
                }
                catch (ApiException<PreconditionFaultDto> ex)
                {
                    // Precondition faults are rethrown with the server's message and the user
                    // name; other failures propagate unchanged.
                    throw new Exception($"Unable to login user '{userName}' because: {ex.Result.Message}", ex);
                }
                // Only cookies that apply to the base address are checked, and the first one named
                // "zalvavia_user" supplies the token.
                foreach (Cookie cookie in cookieContainer.GetCookies(httpClient.BaseAddress))
                {
                    if (cookie.Name == "zalvavia_user")
                    {
                        var token = cookie.Value;
                        if (isExternal)
                            _suiteExternalClients[token] = httpClient;
                        return token;
                    }
                }
                // A successful login that sets no "zalvavia_user" cookie is treated as a failure.
                throw new Exception("Unable to extract auth cookie from response.");
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
        public IAppBuilder ConfigureAuthentication(IAppBuilder builder)
        {
            return builder.UseZalvaviaAuthentication(_zalvaviaAuthenticationOptions);
        }
        public void Logout(string userToken)
        {
            var sessionClient = Get<IAuthenticationServicesClient>(userToken);
            try
            {
                // Blocks until logout completes; any failure is logged at debug level and
                // swallowed, so callers cannot tell whether the session ended.
                sessionClient.Session_LogoutAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Debug("Unable to logout session.", ex);
            }
        }
    }
    /// <summary>
    /// Resolves local file paths to storage-location paths, refreshing its location list at most
    /// once per _updateInterval.
    /// </summary>
    public class StorageServices : IStorageServices
    {
        private readonly IStorageServicesClient _systemClient;
        private readonly TimeSpan _updateInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Serialises GetStorageLocationPathAsync calls so the refresh and the lookup never overlap
        /// on _locations.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
        private readonly Dictionary<string, LocationDto> _locations = new Dictionary<string, LocationDto>();
        /// <summary>
        /// MinValue makes the first call always refresh.
        /// </summary>
        private DateTimeOffset _lastUpdate = DateTimeOffset.MinValue;
        public StorageServices(IStorageServicesClient systemClient)
        {
            _systemClient = systemClient;
        }
        /// <summary>
        /// Clears the cache first, then loads the list and fetches every location's details one by
        /// one; if a call throws, _lastUpdate keeps its old value, so the next lookup retries while
        /// the cache is left partly filled.
        /// </summary>
        private async Task UpdateIfNecessary()
        {
            if (DateTimeOffset.Now - _lastUpdate < _updateInterval)
                return;
            _locations.Clear();
            var locations = await _systemClient.Locations_GetAllAsync(true, true);
            foreach (var locationInfo in locations)
                _locations[locationInfo.Id] = await _systemClient.Locations_GetAsync(locationInfo.Id);
            _lastUpdate = DateTimeOffset.Now;
        }
        /// <summary> Converts local path to docuBridge-controlled path. </summary>
        /// <param name="localPath"> Local path to convert. </param>
        /// <returns> Tuple indicating success and docuBridge path. </returns>
        public async Task<(bool, string)> GetStorageLocationPathAsync(string localPath)
        {
            await _lock.WaitAsync();
            try
            {
                // Try to find the corresponding location by iterating through all of them and find the best fit as
                // there is no method to get location by path, nor is it guaranteed that we match it.
                await UpdateIfNecessary();
                foreach (var location in _locations.Values)
                {
                    var locationPath = location.Path;
                    // Adding a trailing separator stops a location at "D:\Data" from matching
                    // "D:\Database\x.txt".
                    if (!locationPath.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
                        locationPath = $"{locationPath}{System.IO.Path.DirectorySeparatorChar}";
                    // The first location that matches in dictionary enumeration order wins; there
                    // is no longest-prefix comparison. For example, Id "loc1" with Path "D:\Share"
                    // and localPath "d:\share\a\b.txt" matches ignoring case.
                    if (localPath.StartsWith(locationPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Continuing the example, the rest "a\b.txt" gets forward slashes, giving
                        // "loc1/a/b.txt".
                        var resultPath = $"{location.Id}/{localPath.Substring(locationPath.Length).Replace('\\', '/')}";
                        return (true, resultPath);
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
            // Without a match the caller gets false and the input path unchanged.
            return (false, localPath);
        }
    }
    /// <summary>
    /// Blocking store for user settings in CoreServices, grouped by application and key; a null
    /// userId is passed to the service as is.
    /// </summary>
    public class UserSettingsClient : IUserSettingsStore
    {
        private readonly ICoreServicesClient _client;
        public const string ServiceName = "CoreServices";
        public UserSettingsClient(System.Net.Http.HttpClient httpClient)
        {
            _client = new Zalvavia.CoreServices.API.Client.v6.CoreServicesClient(httpClient);
        }
        public void Set(string application, Dictionary<string, string> settings, int? userId = null)
        {
            // The null checks run while arguments are evaluated, so ArgumentNullException is
            // thrown before any request; service failures come out of Wait as AggregateException.
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)),
                settings ?? throw new ArgumentNullException(nameof(settings)), userId).Wait();
        }
        public void Set(string application, string key, string value, int? userId = null)
        {
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)),
                new Dictionary<string, string> {{key ?? throw new ArgumentNullException(nameof(key)), value}}, userId).Wait();
        }
        public Dictionary<string, string> Get(string application, int? userId = null)
        {
            // Copies the result into a dictionary with case-insensitive keys, so "Theme" and
            // "theme" find the same entry.
            return new Dictionary<string, string>(
                _client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Result,
                StringComparer.OrdinalIgnoreCase);
        }
        public string Get(string application, string key, int? userId = null)
        {
            // The service is asked for just this key, and the exact key is then looked up in the
            // returned dictionary; null means it was not returned.
            return _client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)),
                key ?? throw new ArgumentNullException(nameof(key)), userId).Result.TryGetValue(key, out var value) ? value : null;
        }
        public void Delete(string application, int? userId = null)
        {
            // Passes a null key, so the request covers no particular key.
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Wait();
        }
        public void Delete(string application, string key, int? userId = null)
        {
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)),
                key ?? throw new ArgumentNullException(nameof(key)), userId).Wait();
        }
    }
}
