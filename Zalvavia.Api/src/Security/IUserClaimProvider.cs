/*
 * Declares an asynchronous lookup of the claims for a numeric user id.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Zalvavia.Api.Security;

public interface IUserClaimProvider
{
    Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId);
}
