// Part of the stand-in for the suite's back-end services and the docuBridge server (see StandInServer):
// CoreServices v8 (users, groups, roles, settings, modules, event log), its system API v1 (claims,
// closed sessions) and its authentication API v1 (password login, logout).
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Zalvavia.CoreServices.API.Client.v8;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// Users, groups and roles as the test adds them; sessions made by password login (the token comes
/// back as the "zalvavia_user" cookie and is accepted as credential until logout); user settings
/// as written.
/// </summary>
public sealed class CoreServicesStandIn
{
    /// <summary>
    /// Shared lock. AddUser, AddGroup and NameOf take it around their own work, Authenticate takes
    /// it only for the session lookup, and it is handed to every ServiceCall.Map registration
    /// below.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Maps an open session token to its user id. Login adds entries, Logout removes them, and
    /// Authenticate looks them up first.
    /// </summary>
    private readonly Dictionary<string, int> _sessions = [];
    /// <summary>
    /// Tokens in the order Logout closed them. GetClosedSessionIds returns them.
    /// </summary>
    private readonly List<string> _closedSessions = [];
    /// <summary>
    /// Per-user, per-application settings. The application part is the raw "application" query
    /// value, so calls without it share one bucket. Settings creates entries on first use.
    /// </summary>
    private readonly Dictionary<(int User, string Application), Dictionary<string, string>> _userSettings = [];

    public List<UserInfoDto> Users { get; } = [];

    /// <summary>User id → password.</summary>
    public Dictionary<int, string> Passwords { get; } = [];

    public List<GroupDto> Groups { get; } = [];
    public List<RoleDto> Roles { get; } = [];
    public List<ModuleDto> Modules { get; } = [];
    public Dictionary<string, string> LicenseInfo { get; } = [];
    public List<string> ResourceNames { get; } = [];
    public Dictionary<int, UserUiSettingsDto> UiSettings { get; } = [];
    public List<EventLogCreateDto> EventLog { get; } = [];

    /// <summary>
    /// Ids follow the list count, so the first user gets 1, the next 2, and so on. Id 0 is never
    /// assigned; GetClaims answers for it as the system account. Groups are kept as id/name pairs
    /// taken from the given groups.
    /// </summary>
    public UserInfoDto AddUser(string name, string password, string email = null, params GroupDto[] groups)
    {
        lock (_gate)
        {
            var user = new UserInfoDto
            {
                Id = Users.Count + 1, Name = name, Email = email, Groups = groups.Select(g => new UsmSubjectIdDto { Id = g.Id, Name = g.Name }).ToList(),
                Roles = [], FunctionKeys = [], Attributes = []
            };
            Users.Add(user);
            Passwords[user.Id] = password;
            return user;
        }
    }

    /// <summary>
    /// Ids follow the list count in the same way as users, starting at 1.
    /// </summary>
    public GroupDto AddGroup(string name)
    {
        lock (_gate)
        {
            var group = new GroupDto { Id = Groups.Count + 1, Name = name, Attributes = [] };
            Groups.Add(group);
            return group;
        }
    }

    /// <summary>
    /// Whether the request carries a credential the services accept, and whose it is: an open
    /// session token (header or cookie), or a signed internal token (its "userId" claim).
    /// </summary>
    public (bool Accepted, int? UserId) Authenticate(string token)
    {
        // A null or empty token is refused before any lookup.
        if (string.IsNullOrEmpty(token))
            return (false, null);
        lock (_gate)
        {
            // Open session tokens are checked before any attempt to read the token as three
            // dot-separated parts.
            if (_sessions.TryGetValue(token, out var sessionUser))
                return (true, sessionUser);
        }
        var parts = token.Split('.');
        if (parts.Length != 3)
            return (false, null);
        // The middle part is base64url. It is mapped to base64 and padded to a multiple of 4: a
        // 10-character payload gets (4 - 10 % 4) % 4 = 2 '=' characters, and a 12-character
        // payload gets none.
        var payload = parts[1].Replace('-', '+').Replace('_', '/');
        var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
        // Any three-part token that decodes is accepted. A missing or non-numeric "userId" claim
        // gives a null UserId, not a refusal.
        return (true, int.TryParse(claims.Value<string>("userId"), out var userId) ? userId : null);
    }

    public void Map(WebApplication app)
    {
        ServiceCall.Map(app, "api/v1/BasicAuth/Login", _gate, call =>
        {
            var login = call.Body<JObject>();
            // Deleted users are skipped and names match without regard to case.
            var user = Users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Name, login?.Value<string>("userName"), StringComparison.OrdinalIgnoreCase));
            // An unknown name and a wrong password give the same 412 error.
            if (user == null || Passwords.GetValueOrDefault(user.Id) != login.Value<string>("password"))
                throw new ServiceError(412, "Invalid user name or password.");
            // 24 random bytes give a 48-character hex token.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            _sessions[token] = user.Id;
            call.Response.Cookies.Append("zalvavia_user", token, new CookieOptions { Path = "/", HttpOnly = true });
            return null;
        });
        ServiceCall.Map(app, "api/v1/Session/Logout", _gate, call =>
        {
            // Only a token that was open is recorded as closed, so a repeated or unknown logout
            // adds nothing.
            if (_sessions.Remove(call.Token))
                _closedSessions.Add(call.Token);
            return null;
        });
        ServiceCall.Map(app, "api/system/v1/Session/GetClaims", _gate, call =>
        {
            // User 0 is the services' own account, which the programs act as when no user is given.
            if ((call.Int("userId") ?? 0) == 0)
                return new[] { Claim("userId", "0"), Claim("userName", "system") };
            // An id other than 0 must name an existing user, or User throws NotFound. The claims
            // are userId and userName, then one per group and one per role.
            var user = User(call.Int("userId") ?? 0);
            return new[] { Claim("userId", user.Id.ToString()), Claim("userName", user.Name) }
                .Concat((user.Groups ?? []).Select(g => Claim("group", g.Name)))
                .Concat((user.Roles ?? []).Select(r => Claim("role", r.Name)));
        });
        // Returns a copy taken at call time.
        ServiceCall.Map(app, "api/system/v1/Session/GetClosedSessionIds", _gate, _ => _closedSessions.ToArray());

        // A missing id becomes 0, which no user has, so the call ends in NotFound.
        ServiceCall.Map(app, "api/v8/Users/Get", _gate, call => User(call.Int("id") ?? 0));
        ServiceCall.Map(app, "api/v8/Users/GetAll", _gate, call =>
        {
            var name = call.Query("name");
            // Without wildcards the escaped name matches anywhere, so "ad" finds "Admin". With *
            // or ? the match is anchored: "a*n" becomes "^a.*n$", which also matches "Admin"
            // because matching ignores case.
            var pattern = name == null ? null
                : name.IndexOfAny(['*', '?']) < 0 ? Regex.Escape(name) : "^" + Regex.Escape(name).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            // The value goes through bool.Parse, so anything but true or false throws.
            var deleted = call.Query("deleted");
            // maxResults is applied after filtering; without it every match is returned.
            return Users.Where(u => (pattern == null || Regex.IsMatch(u.Name, pattern, RegexOptions.IgnoreCase))
                                    && (deleted == null || u.Deleted == bool.Parse(deleted))
                                    && (call.Query("email") is not { } email || string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                .Take(call.Int("maxResults") ?? int.MaxValue).ToArray();
        });
        // A missing or non-numeric id compares as null and finds no group.
        ServiceCall.Map(app, "api/v8/Groups/Get", _gate, call => Groups.FirstOrDefault(g => g.Id == call.Int("id")) ?? throw ServiceError.NotFound("Group", call.Query("id")));
        // These calls return the public collections just as the test filled them.
        ServiceCall.Map(app, "api/v8/Groups/GetAll", _gate, _ => Groups);
        ServiceCall.Map(app, "api/v8/Roles/GetAll", _gate, _ => Roles);
        ServiceCall.Map(app, "api/v8/ModuleInfo/GetModules", _gate, _ => Modules);
        ServiceCall.Map(app, "api/v8/LicenseInfo/Get", _gate, _ => LicenseInfo);
        ServiceCall.Map(app, "api/v8/Translations/GetResourceNames", _gate, _ => ResourceNames);
        ServiceCall.Map(app, "api/v8/UserUiSettings/Get", _gate, call =>
        {
            // The userId query value wins over the caller's own id; with neither, 0 gives
            // NotFound. A user with no stored UI settings gets an empty DTO.
            var user = User(call.Int("userId") ?? call.UserId ?? 0);
            return UiSettings.TryGetValue(user.Id, out var settings) ? settings : new UserUiSettingsDto();
        });
        ServiceCall.Map(app, "api/v8/UserSettings/Get", _gate, call =>
        {
            var settings = Settings(call);
            var key = call.Query("key");
            // A key filter gives a dictionary with at most one entry; an absent key gives an empty
            // one, not an error.
            return key == null ? settings : settings.Where(s => s.Key == key).ToDictionary();
        });
        ServiceCall.Map(app, "api/v8/UserSettings/Put", _gate, call =>
        {
            var settings = Settings(call);
            // Merges into the existing settings, overwriting the given keys and keeping the
            // others.
            foreach (var (key, value) in call.Body<Dictionary<string, string>>())
                settings[key] = value;
            return null;
        });
        ServiceCall.Map(app, "api/v8/UserSettings/Delete", _gate, call =>
        {
            var settings = Settings(call);
            // With a key, only that setting goes (an absent key is a no-op); without one, every
            // setting for the user and application is cleared.
            if (call.Query("key") is { } key)
                settings.Remove(key);
            else
                settings.Clear();
            return null;
        });
        ServiceCall.Map(app, "api/v8/EventLog/Post", _gate, call =>
        {
            EventLog.Add(call.Body<EventLogCreateDto>());
            return null;
        });
    }

    /// <summary>The name of the user with the id, or null.</summary>
    public string NameOf(int? id)
    {
        // A null or unknown id gives null.
        lock (_gate)
            return Users.FirstOrDefault(u => u.Id == id)?.Name;
    }

    private UserInfoDto User(int id) => Users.FirstOrDefault(u => u.Id == id) ?? throw ServiceError.NotFound("User", id.ToString());

    private Dictionary<string, string> Settings(ServiceCall call)
    {
        // The user is resolved first, so an unknown user throws before any settings bucket is
        // created.
        var key = (User(call.Int("userId") ?? call.UserId ?? 0).Id, call.Query("application"));
        // The assignment expression both stores the new empty dictionary and returns it.
        return _userSettings.TryGetValue(key, out var settings) ? settings : _userSettings[key] = [];
    }

    /// <summary>
    /// Each claim is typed as the XML Schema string type.
    /// </summary>
    private static object Claim(string type, string value) => new { type, value, valueType = "http://www.w3.org/2001/XMLSchema#string" };
}
