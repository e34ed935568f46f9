using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace Zalvavia.Api.Security;

/// <summary>
/// A session is valid unless CoreServices lists it as closed. The list is fetched again once
/// SessionBlacklistRefreshInterval has passed since the last fetch.
/// </summary>
public class UserSessionValidator : IUserSessionValidator
{
    private readonly IClosedSessionsProvider _closedSessionsProvider;
    private readonly TimeSpan _refreshInterval;
    private readonly SemaphoreSlim _lock = new(1);
    private HashSet<string> _closedSessionIds = [];
    private DateTime _lastRefresh = DateTime.MinValue;

    public UserSessionValidator(IClosedSessionsProvider closedSessionsProvider, IOptions<InternalAccessTokenOptions> options)
    {
        _closedSessionsProvider = closedSessionsProvider;
        _refreshInterval = options.Value.SessionBlacklistRefreshInterval;
    }

    public async Task<bool> ValidateAsync(string sessionId)
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (DateTime.UtcNow - _lastRefresh >= _refreshInterval)
            {
                _closedSessionIds = new HashSet<string>(await _closedSessionsProvider.GetClosedSessionIdsAsync().ConfigureAwait(false));
                _lastRefresh = DateTime.UtcNow;
            }

            return !_closedSessionIds.Contains(sessionId);
        }
        finally
        {
            _lock.Release();
        }
    }
}
