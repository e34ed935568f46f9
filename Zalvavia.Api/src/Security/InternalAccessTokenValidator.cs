using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Zalvavia.Api.Security;

/// <summary>
/// Accepts the tokens that InternalAccessTokenProvider and ImpersonatingAccessTokenProvider issue:
/// signed with the system certificate, for the configured issuer and audience, not expired. The
/// claims keep their short names (JwtMapping), "exp" becoming "sessionExpires".
/// </summary>
public class InternalAccessTokenValidator : IInternalAccessTokenValidator
{
    private readonly JwtSecurityTokenHandler _handler = new()
    {
        InboundClaimTypeMap = JwtMapping.InboundClaimMap,
        InboundClaimFilter = JwtMapping.InboundClaimFilter
    };

    private readonly TokenValidationParameters _parameters;

    public InternalAccessTokenValidator(IOptions<InternalAccessTokenOptions> options)
    {
        _parameters = new TokenValidationParameters
        {
            ValidIssuer = options.Value.Issuer,
            ValidAudience = options.Value.Audience,
            IssuerSigningKey = new X509SecurityKey(InternalAccessTokenProvider.LoadCertificate(options.Value)),
            AuthenticationType = ZalvaviaIdentity.AuthenticationType,
            NameClaimType = AuthenticationClaimType.UserName
        };
    }

    /// <summary>
    /// Gives null for a token that is malformed or fails any of the checks.
    /// </summary>
    public Task<ClaimsPrincipal> ValidateAsync(string token)
    {
        try
        {
            return Task.FromResult(_handler.ValidateToken(token, _parameters, out _));
        }
        catch (Exception e) when (e is SecurityTokenException or ArgumentException)
        {
            return Task.FromResult<ClaimsPrincipal>(null);
        }
    }
}
