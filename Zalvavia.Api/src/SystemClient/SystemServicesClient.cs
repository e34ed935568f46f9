using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.CoreServices.API.SystemClient.v1;

/// <summary>
/// HTTP client of the CoreServices system API v1. Routes: each operation Tag_OperationAsync is sent
/// as GET to "api/system/v1/Tag/Operation" below the HttpClient's base address, e.g.
/// Session_GetClaimsAsync(5) to "api/system/v1/Session/GetClaims?userId=5"; answers are JSON
/// (camelCase names) and any status outside 2xx is thrown as an <see cref="HttpRequestException"/>
/// carrying the status.
/// </summary>
public class SystemServicesClient : ISystemServicesClient
{
    private readonly HttpClient _httpClient;

    public SystemServicesClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, [CallerMemberName] string operation = "")
    {
        var response = await ServiceRequest.SendAsync(_httpClient, null, "api/system/v1/", operation, query, null,
            (status, _, _, _) => new HttpRequestException($"The HTTP status code of the response was not expected ({status}).", null, (HttpStatusCode)status), cancellationToken).ConfigureAwait(false);
        return await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
    }

    public Task<ICollection<ClaimDto>> Session_GetClaimsAsync(int userId, CancellationToken cancellationToken = default) => Send<ICollection<ClaimDto>>(cancellationToken, new { userId });

    public Task<ICollection<string>> Session_GetClosedSessionIdsAsync(CancellationToken cancellationToken = default) => Send<ICollection<string>>(cancellationToken);
}
