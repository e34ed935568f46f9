/*
 * Wraps each SubmissionValidationServices v6 operation as a pair of methods: an async one that
 * packs its arguments into an anonymous query object and an optional body and hands them to Send,
 * and a blocking one that waits on it. Send passes the request to ServiceRequest.SendAsync with
 * the fixed prefix "api/v6/" and this class's Error factory, then reads the answer through
 * ServiceRequest.ReadAsync. The only state is the injected HttpClient, which every call shares, so
 * its setup belongs to whoever creates the client.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// HTTP client of the SubmissionValidationServices v6 over the HttpClient it is given (base
    /// address and credentials are set on it). Routes: each operation Tag_OperationAsync is sent to
    /// "api/v6/Tag/Operation" below the base address, e.g. Sessions_GetNodeSettingsAsync("s1", "n1")
    /// to GET "api/v6/Sessions/GetNodeSettings?id=s1&amp;nodeId=n1"; the other arguments go in the
    /// query string (nulls are left out), the one body argument as JSON with POST, and a call
    /// without a body is a GET. Answers are JSON (camelCase names, enums as strings); any status
    /// outside 2xx is thrown as an <see cref="HttpRequestException"/> with that status. The blocking
    /// forms wait for the async ones.
    /// </summary>
    public class SubmissionValidationServicesClient : ISubmissionValidationServicesClient
    {
        /// <summary>
        /// Kept for the instance's lifetime and not disposed by this class; whoever passed it in
        /// decides when it goes away.
        /// </summary>
        private readonly HttpClient _httpClient;

        public SubmissionValidationServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// [CallerMemberName] makes the compiler fill operation with the name of the calling
        /// member, so each Async wrapper must call Send itself: Sessions_GetAsync passes
        /// "Sessions_GetAsync", and renaming a wrapper changes the operation that is sent.
        /// </summary>
        private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, object body = null, [CallerMemberName] string operation = "")
        {
            // ConfigureAwait(false) keeps both awaits off the caller's synchronization context;
            // Error is handed over as the factory for failing statuses.
            var response = await ServiceRequest.SendAsync(_httpClient, null, "api/v6/", operation, query, body, Error, cancellationToken).ConfigureAwait(false);
            // Operations with nothing to return still come through here as Send<object>, and their
            // wrappers drop the value.
            return await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the status code and the answer text are used; headers and media type are ignored. A
        /// 404 with body "not found" gives the message "SubmissionValidationServices answered with
        /// status 404: not found" and StatusCode HttpStatusCode.NotFound.
        /// </summary>
        private static System.Exception Error(int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, string mediaType)
        {
            return new HttpRequestException($"SubmissionValidationServices answered with status {statusCode}: {response}", null, (HttpStatusCode)statusCode);
        }

        /// <summary>
        /// The blocking forms pass no cancellation token, and GetAwaiter().GetResult() rethrows the
        /// task's exception itself rather than an AggregateException, so callers catch
        /// HttpRequestException the same way in both forms.
        /// </summary>
        public ICollection<SessionDto> Sessions_GetAll() => Sessions_GetAllAsync().GetAwaiter().GetResult();

        public Task<ICollection<SessionDto>> Sessions_GetAllAsync(CancellationToken cancellationToken = default) => Send<ICollection<SessionDto>>(cancellationToken);

        public SessionDto Sessions_Get(string id) => Sessions_GetAsync(id).GetAwaiter().GetResult();

        public Task<SessionDto> Sessions_GetAsync(string id, CancellationToken cancellationToken = default) => Send<SessionDto>(cancellationToken, new { id });

        public void Sessions_StartSession(string id, bool? completeGroup = null) => Sessions_StartSessionAsync(id, completeGroup).GetAwaiter().GetResult();

        /// <summary>
        /// A null completeGroup is left out of the query, so the service then sees only id.
        /// </summary>
        public Task Sessions_StartSessionAsync(string id, bool? completeGroup = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, completeGroup });

        public void Sessions_DeleteSession(string id) => Sessions_DeleteSessionAsync(id).GetAwaiter().GetResult();

        public Task Sessions_DeleteSessionAsync(string id, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id });

        public ICollection<SessionDto> Sessions_CreateSession(SessionParameters request) => Sessions_CreateSessionAsync(request).GetAwaiter().GetResult();

        /// <summary>
        /// Naming the body argument leaves query null, so request is the only data sent.
        /// </summary>
        public Task<ICollection<SessionDto>> Sessions_CreateSessionAsync(SessionParameters request, CancellationToken cancellationToken = default) => Send<ICollection<SessionDto>>(cancellationToken, body: request);

        public void Sessions_SetSessionSetting(string id, object values) => Sessions_SetSessionSettingAsync(id, values).GetAwaiter().GetResult();

        /// <summary>
        /// values may be any object and is sent as the body as it is, while id goes in the query.
        /// </summary>
        public Task Sessions_SetSessionSettingAsync(string id, object values, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id }, values);

        public void Sessions_GetSubmissionDate(string id) => Sessions_GetSubmissionDateAsync(id).GetAwaiter().GetResult();

        public Task Sessions_GetSubmissionDateAsync(string id, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id });

        public ICollection<SessionNodeDto> Sessions_GetNodesSettings(string id) => Sessions_GetNodesSettingsAsync(id).GetAwaiter().GetResult();

        public Task<ICollection<SessionNodeDto>> Sessions_GetNodesSettingsAsync(string id, CancellationToken cancellationToken = default) => Send<ICollection<SessionNodeDto>>(cancellationToken, new { id });

        public SessionNodeDto Sessions_GetNodeSettings(string id, string nodeId) => Sessions_GetNodeSettingsAsync(id, nodeId).GetAwaiter().GetResult();

        /// <summary>
        /// The anonymous type takes its member names from the parameters, so renaming id or nodeId
        /// here changes the query keys.
        /// </summary>
        public Task<SessionNodeDto> Sessions_GetNodeSettingsAsync(string id, string nodeId, CancellationToken cancellationToken = default) => Send<SessionNodeDto>(cancellationToken, new { id, nodeId });

        public void Sessions_SetNodeSetting(string id, string nodeId, SetSessionNodeSettingRequest req) => Sessions_SetNodeSettingAsync(id, nodeId, req).GetAwaiter().GetResult();

        /// <summary>
        /// id and nodeId go in the query and req is the body, which makes this call a POST.
        /// </summary>
        public Task Sessions_SetNodeSettingAsync(string id, string nodeId, SetSessionNodeSettingRequest req, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, nodeId }, req);

        public void Sessions_DeleteNodeSetting(string id, string nodeId) => Sessions_DeleteNodeSettingAsync(id, nodeId).GetAwaiter().GetResult();

        public Task Sessions_DeleteNodeSettingAsync(string id, string nodeId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, nodeId });

        public void Profiles_ReloadProfiles() => Profiles_ReloadProfilesAsync().GetAwaiter().GetResult();

        /// <summary>
        /// With neither query nor body, this is a GET that carries no arguments.
        /// </summary>
        public Task Profiles_ReloadProfilesAsync(CancellationToken cancellationToken = default) => Send<object>(cancellationToken);

        public void Connections_RenewConnection(string connectionId) => Connections_RenewConnectionAsync(connectionId).GetAwaiter().GetResult();

        public Task Connections_RenewConnectionAsync(string connectionId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { connectionId });
    }
}
