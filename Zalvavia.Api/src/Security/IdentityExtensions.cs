/*
 * Offers the same claim readers for any IPrincipal, plus primary and secondary timezones. Every
 * lookup goes through the private ClaimsIdentity helper. As a result, only the principal's
 * Identity is searched, not all of its identities. A principal whose Identity is null or is not a
 * ClaimsIdentity throws SecurityException instead of returning defaults. Otherwise missing claims
 * give the same fallbacks: null, 0, "SYSTEM", "en", empty sequences or the Unix epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;

namespace Zalvavia.Api.Security;

public static class IdentityExtensions {
    public static string RemoteAddress(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("remoteAddress")?.Value;
    }

    /// <summary>
    /// A null Identity counts as unauthenticated and returns false without reading claims. An
    /// authenticated identity that is not a ClaimsIdentity throws SecurityException from SessionId.
    /// </summary>
    public static bool IsSystem(this IPrincipal principal) {
        return (principal.Identity?.IsAuthenticated ?? false) && SessionId(principal) == null;
    }

    /// <summary>
    /// Presence alone grants the right, and the claim value is not read.
    /// </summary>
    public static bool CanChangePassword(this IPrincipal principal) {
        return principal.ClaimsIdentity().HasClaim(c => c.Type.Equals("canChangePassword"));
    }

    /// <summary>
    /// A missing or non-numeric userId gives 0.
    /// </summary>
    public static int Id(this IPrincipal principal) {
        return int.TryParse(principal.ClaimsIdentity().FindFirst("userId")?.Value, out int id) ? id : 0;
    }

    /// <summary>
    /// Principals without a userName claim are reported as "SYSTEM".
    /// </summary>
    public static string Name(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("userName")?.Value ?? "SYSTEM";
    }

    public static string Email(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("email")?.Value;
    }

    public static string Department(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("department")?.Value;
    }

    public static string UiLanguage(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("language")?.Value ?? "en";
    }

    public static string RegionalFormat(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("region")?.Value ?? "en";
    }

    /// <summary>
    /// Each "id:name" group claim is parsed by UsmEntityId during enumeration. One malformed value
    /// throws ArgumentException partway through the iteration.
    /// </summary>
    public static IEnumerable<UsmEntityId> Groups(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindAll("group").Select(c => UsmEntityId.Parse(c.Value));
    }

    public static IEnumerable<int> GroupIds(this IPrincipal principal) {
        return principal.Groups().Select(g => g.Id);
    }

    public static bool IsInGroup(this IPrincipal principal, int groupId) {
        return principal.GroupIds().Contains(groupId);
    }

    public static IEnumerable<string> GroupNames(this IPrincipal principal) {
        return principal.Groups().Select(g => g.Name);
    }
    /// <summary>
    /// Group names are compared ignoring case.
    /// </summary>
    public static bool IsInGroup(this IPrincipal principal, string groupName) {
        return principal.GroupNames().Contains(groupName, StringComparer.OrdinalIgnoreCase);
    }

    public static IEnumerable<UsmEntityId> Roles(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindAll("role").Select(c => UsmEntityId.Parse(c.Value));
    }

    public static IEnumerable<int> RoleIds(this IPrincipal principal) {
        return principal.Roles().Select(r => r.Id);
    }

    public static bool IsInRole(this IPrincipal principal, int roleId) {
        return principal.RoleIds().Contains(roleId);
    }

    public static IEnumerable<string> RoleNames(this IPrincipal principal) {
        return principal.Roles().Select(r => r.Name);
    }
    public static bool IsInRole(this IPrincipal principal, string roleName) {
        return principal.RoleNames().Contains(roleName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads one comma-separated claim and splits it without trimming. An empty claim value yields
    /// a single empty string, and a missing claim yields no codes.
    /// </summary>
    public static IEnumerable<string> FunctionCodes(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("functionCodes")?.Value.Split(',') ?? Enumerable.Empty<string>();
    }

    public static bool HasFunction(this IPrincipal principal, string functionCode) {
        return principal.FunctionCodes().Contains(functionCode, StringComparer.OrdinalIgnoreCase);
    }

    public static string SessionId(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("sessionId")?.Value;
    }
    /// <summary>
    /// The claim holds whole seconds. For example, "1800" gives 30 minutes; a missing or unparsable
    /// claim gives zero.
    /// </summary>
    public static TimeSpan SessionTimeout(this IPrincipal principal) {
        return TimeSpan.FromSeconds(int.TryParse(principal.ClaimsIdentity().FindFirst("sessionTimeout")?.Value, out int seconds)
            ? seconds
            : 0);
    }

    /// <summary>
    /// The claim holds Unix seconds as a long. A missing or unparsable claim returns the Unix
    /// epoch.
    /// </summary>
    public static DateTimeOffset SessionExpires(this IPrincipal principal) {
        return DateTimeOffset.FromUnixTimeSeconds(long.TryParse(principal.ClaimsIdentity().FindFirst("sessionExpires")?.Value, out long expires)
            ? expires
            : 0);
    }

    public static string AuthenticationType(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("authType")?.Value;
    }

    public static string AuthenticationProvider(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("authProvider")?.Value;
    }

    public static IEnumerable<LicenseClaimValue> Licenses(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindAll("license").Select(c => LicenseClaimValue.Parse(c.Value));
    }

    /// <summary>
    /// Returns the first license whose module matches ignoring case, or null.
    /// </summary>
    public static LicenseClaimValue License(this IPrincipal principal, string moduleCode) {
        return principal.Licenses().FirstOrDefault(c => c.Module.Equals(moduleCode, StringComparison.OrdinalIgnoreCase));
    }

    public static string PrimaryTimezone(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("primaryTimezone")?.Value;
    }

    /// <summary>
    /// Splits the same way as FunctionCodes: at commas, with no trimming. A missing claim gives an
    /// empty sequence.
    /// </summary>
    public static IEnumerable<string> SecondaryTimezones(this IPrincipal principal) {
        return principal.ClaimsIdentity().FindFirst("secondaryTimezones")?.Value.Split(',') ?? Enumerable.Empty<string>();
    }

    /// <summary>
    /// Guards every claim reader in this class. The pattern match fails for a null principal, a
    /// null Identity or a non-claims identity, and each of these cases throws SecurityException.
    /// </summary>
    private static ClaimsIdentity ClaimsIdentity(this IPrincipal principal) {
        if (principal?.Identity is not ClaimsIdentity identity) {
            throw new SecurityException("Invalid service principal");
        }

        return identity;
    }
}
