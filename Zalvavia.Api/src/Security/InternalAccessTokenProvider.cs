using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Zalvavia.Api.Security;

/// <summary>
/// Issues the system's own token: a JWT without user claims, so the principal it gives has no
/// session and counts as the system. It is reused until less than MinLifeTime of it is left.
/// </summary>
public class InternalAccessTokenProvider : IInternalAccessTokenProvider
{
    private readonly InternalAccessTokenOptions _options;
    private readonly object _lock = new();
    private (string Token, DateTime Expires) _current;

    public InternalAccessTokenProvider(IOptions<InternalAccessTokenOptions> options)
    {
        _options = options.Value;
    }

    public string GetToken()
    {
        lock (_lock)
        {
            if (_current.Token == null || _current.Expires - DateTime.UtcNow < _options.MinLifeTime)
            {
                _current = CreateToken(_options, []);
            }

            return _current.Token;
        }
    }

    /// <summary>
    /// Signs the claims with the system certificate for the configured issuer and audience; the
    /// token expires MaxLifeTime from now.
    /// </summary>
    internal static (string Token, DateTime Expires) CreateToken(InternalAccessTokenOptions options, IEnumerable<Claim> claims)
    {
        var now = DateTime.UtcNow;
        var expires = now + options.MaxLifeTime;
        var token = new JwtSecurityTokenHandler().CreateEncodedJwt(options.Issuer, options.Audience, new ClaimsIdentity(claims), now, expires, now,
            new X509SigningCredentials(LoadCertificate(options)));

        return (token, expires);
    }

    internal static X509Certificate2 LoadCertificate(InternalAccessTokenOptions options)
    {
        return (options.Certificate ?? throw new InvalidOperationException("No system certificate is configured for internal access tokens (serviceauth.xml or zalvavia-system.pfx).")).LoadCertificate();
    }
}
