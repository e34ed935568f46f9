using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Extensions;

namespace Zalvavia.Api.Security;

/// <summary>
/// Signs in the caller of an "Authorization: Zalvavia &lt;token&gt;" request. A request without
/// such a header gives no result; a token that does not validate, or whose session was closed,
/// fails.
/// </summary>
public class ZalvaviaAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly IInternalAccessTokenValidator _tokenValidator;
    private readonly IUserSessionValidator _sessionValidator;

    public ZalvaviaAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
        IInternalAccessTokenValidator tokenValidator, IUserSessionValidator sessionValidator)
        : base(options, logger, encoder)
    {
        _tokenValidator = tokenValidator;
        _sessionValidator = sessionValidator;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Request.TryGetAuthorizationHeader(out var scheme, out var token) || !ZalvaviaAuthHeader.AuthType.Equals(scheme, StringComparison.OrdinalIgnoreCase))
        {
            return AuthenticateResult.NoResult();
        }

        var principal = await _tokenValidator.ValidateAsync(token).ConfigureAwait(false);

        if (principal == null)
        {
            return AuthenticateResult.Fail("Invalid access token.");
        }

        var sessionId = principal.SessionId();

        if (sessionId != null && !await _sessionValidator.ValidateAsync(sessionId).ConfigureAwait(false))
        {
            return AuthenticateResult.Fail("The session has been closed.");
        }

        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }
}
