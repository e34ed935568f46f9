using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    /// <summary>
    /// Password login and logout of a user session at CoreServices.
    /// </summary>
    public interface IAuthenticationServicesClient
    {
        /// <summary>
        /// Logs the user in; the session token comes back as the "zalvavia_user" cookie. A refused
        /// login is thrown as <see cref="ApiException{TResult}"/> of <see cref="PreconditionFaultDto"/>.
        /// </summary>
        Task BasicAuth_LoginAsync(PasswordLoginDto login, CancellationToken cancellationToken = default);

        /// <summary>
        /// Ends the session that the client's credentials belong to.
        /// </summary>
        Task Session_LogoutAsync(CancellationToken cancellationToken = default);
    }
}
