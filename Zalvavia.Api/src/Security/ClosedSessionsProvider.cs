/*
 * Supplies the ids of closed sessions by calling the session endpoint of a SystemServicesClient
 * built on the injected HttpClient.
 */
using System.Collections.Generic;
using System.Net.Http;
using Zalvavia.CoreServices.API.SystemClient.v1;

namespace Zalvavia.Api.Security;

public class ClosedSessionsProvider: IClosedSessionsProvider {
    private readonly ISystemServicesClient _client;

    public const string ServiceName = "CoreServices";
        
    public ClosedSessionsProvider(HttpClient httpClient) {
        _client = new SystemServicesClient(httpClient);
    }

    public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetClosedSessionIdsAsync() {
        // ConfigureAwait(false) resumes without the caller's context.
        return await _client.Session_GetClosedSessionIdsAsync().ConfigureAwait(false);
    }
}
