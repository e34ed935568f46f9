/*
 * Fetches a user's claims through a system services client built on the given HttpClient. Each
 * returned item becomes a Claim with its type, value and value type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Zalvavia.CoreServices.API.SystemClient.v1;

namespace Zalvavia.Api.Security;

public class UserClaimProvider : IUserClaimProvider
{
    private readonly ISystemServicesClient _client;

    public const string ServiceName = "CoreServices";

    public UserClaimProvider(HttpClient httpClient)
    {
        _client = new SystemServicesClient(httpClient);
    }

    public async Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId)
    {
        var claims = await _client.Session_GetClaimsAsync(userId).ConfigureAwait(false);
        // The Select is lazy: new Claim objects are created each time the result is enumerated.
        return claims.Select(c => new Claim(c.Type, c.Value, c.ValueType));
    }
}
