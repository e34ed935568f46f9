using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.CoreServices.API.SystemClient.v1;

/// <summary>
/// The CoreServices calls that only services make among themselves.
/// </summary>
public interface ISystemServicesClient
{
    /// <summary>
    /// The claims of the user with the given id, as they go into a token issued for that user.
    /// </summary>
    Task<ICollection<ClaimDto>> Session_GetClaimsAsync(int userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The ids of the sessions that were closed and whose tokens are no longer accepted.
    /// </summary>
    Task<ICollection<string>> Session_GetClosedSessionIdsAsync(CancellationToken cancellationToken = default);
}
