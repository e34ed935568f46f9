/*
 * Caches users, groups and roles from an underlying user information service for a fixed timeout.
 * Each property takes the lock and calls Refresh, which reloads all three when the timeout has
 * passed, when any of them is still missing, or when Clear forces it.
 */
using System;
using System.Linq;
using Zalvavia.Caching;

namespace Zalvavia.UserInformation;

public class CachedUserInformation : IUserInformation, IClearCache
{
    private readonly IUserInformation _service;
    private readonly TimeSpan _timeout;
    private readonly object _sync = new();

    private ISubjectCollection<User> _users;
    private ISubjectCollection<Group> _groups;
    private ISubjectCollection<Role> _roles;
    private DateTime _lastRefresh;

    public CachedUserInformation(IUserInformation service, TimeSpan timeout)
    {
        _service = service;
        _timeout = timeout;
    }

    public ISubjectCollection<User> Users
    {
        get
        {
            lock (_sync)
            {
                Refresh(false);
                return _users;
            }
        }
    }

    public ISubjectCollection<Group> Groups
    {
        get
        {
            lock (_sync)
            {
                Refresh(false);
                return _groups;
            }
        }
    }

    public ISubjectCollection<Role> Roles
    {
        get
        {
            lock (_sync)
            {
                Refresh(false);
                return _roles;
            }
        }
    }

    public void Clear()
    {
        lock (_sync)
        {
            // Reloads from the service at once rather than just emptying the cache.
            Refresh(true);
        }
    }

    private void Refresh(bool force)
    {
        // With a five-minute timeout and a refresh at 10:00, a call at 10:04 uses the cache and a
        // call at 10:06 reloads.
        if (!force && DateTime.UtcNow - _timeout <= _lastRefresh && _users != null && _groups != null && _roles != null)
            return;

        var users = _service.Users;
        // A null from the service keeps the previous collection, or an empty one on first load, so
        // the properties never return null.
        _users = users ?? _users ?? new SubjectCollection<User>(Enumerable.Empty<User>());

        var groups = _service.Groups;
        _groups = groups ?? _groups ?? new SubjectCollection<Group>(Enumerable.Empty<Group>());

        var roles = _service.Roles;
        _roles = roles ?? _roles ?? new SubjectCollection<Role>(Enumerable.Empty<Role>());

        // The timestamp advances only when all three calls return data, so a partial result is
        // retried on the next access.
        if (users != null && groups != null && roles != null)
            _lastRefresh = DateTime.UtcNow;
    }
}
