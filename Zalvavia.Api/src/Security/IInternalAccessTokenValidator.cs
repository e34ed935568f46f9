/*
 * Checks an internal service-to-service access token asynchronously against the internal signing
 * key option, returning the claims principal it carries.
 */
using System.Security.Claims;
using System.Threading.Tasks;

namespace Zalvavia.Api.Security
{
    public interface IInternalAccessTokenValidator
    {
        /// <summary>
        /// 驗證內部通訊使用存取令牌，配合 <see cref="ZalvaviaApiOptions.InternalAccessTokenSigningKey"/>
        /// </summary>
        Task<ClaimsPrincipal> ValidateAsync(string token);
    }
}
