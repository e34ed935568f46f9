using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Extensions.Options;

namespace Zalvavia.Api.Security;

/// <summary>
/// Issues tokens that carry the claims CoreServices holds for a user. A user's token is reused
/// until less than MinLifeTime of it is left; expired ones are dropped every
/// ProviderCacheCleanupInterval.
/// </summary>
public class ImpersonatingAccessTokenProvider : IImpersonatingAccessTokenProvider
{
    private readonly InternalAccessTokenOptions _options;
    private readonly IUserClaimProvider _claimProvider;
    private readonly ConcurrentDictionary<int, (string Token, DateTime Expires)> _tokens = new();
    private DateTime _lastCleanup = DateTime.UtcNow;

    public ImpersonatingAccessTokenProvider(IOptions<InternalAccessTokenOptions> options, IUserClaimProvider claimProvider)
    {
        _options = options.Value;
        _claimProvider = claimProvider;
    }

    public string GetToken(int userId)
    {
        var now = DateTime.UtcNow;

        if (now - _lastCleanup > _options.ProviderCacheCleanupInterval)
        {
            _lastCleanup = now;

            foreach (var expired in _tokens.Where(entry => entry.Value.Expires <= now))
            {
                _tokens.TryRemove(expired.Key, out _);
            }
        }

        if (!_tokens.TryGetValue(userId, out var token) || token.Expires - now < _options.MinLifeTime)
        {
            token = InternalAccessTokenProvider.CreateToken(_options, _claimProvider.GetUserClaimsAsync(userId).GetAwaiter().GetResult());
            _tokens[userId] = token;
        }

        return token.Token;
    }
}
