/*
 * Typed readers for the custom claims on a ClaimsPrincipal: user details, groups, roles, function
 * codes, session data, authentication source and licenses. Missing claims fall back to null, zero,
 * an empty sequence or a fixed default instead of throwing. Malformed group, role and license
 * values throw only when their sequences are enumerated. FindFirst and FindAll here search every
 * identity of the principal. Group and role claims hold "id:name" strings parsed by UsmEntityId,
 * and license claims use LicenseClaimValue's "module:named:level" format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Zalvavia.Api.Security;

public static class ClaimsPrincipalExtensions {
    public static string RemoteAddress(this ClaimsPrincipal principal) {
        return principal.FindFirst("remoteAddress")?.Value;
    }

    /// <summary>
    /// A principal counts as system when it is authenticated but has no sessionId claim, so a
    /// principal with a session is never system.
    /// </summary>
    public static bool IsSystem(this ClaimsPrincipal principal) {
        return principal.Identity.IsAuthenticated && SessionId(principal) == null;
    }

    /// <summary>
    /// Only the claim's presence is checked and its value is ignored, so a value of "false" still
    /// grants the right.
    /// </summary>
    public static bool CanChangePassword(this ClaimsPrincipal principal) {
        return principal.HasClaim(c => c.Type.Equals("canChangePassword"));
    }

    /// <summary>
    /// A missing or non-integer userId yields 0, so 0 also means no user id.
    /// </summary>
    public static int Id(this ClaimsPrincipal principal) {
        return int.TryParse(principal.FindFirst("userId")?.Value, out int id) ? id : 0;
    }

    public static string Name(this ClaimsPrincipal principal) {
        return principal.FindFirst("userName")?.Value ?? "SYSTEM";
    }

    public static string Email(this ClaimsPrincipal principal) {
        return principal.FindFirst("email")?.Value;
    }

    public static string Department(this ClaimsPrincipal principal) {
        return principal.FindFirst("department")?.Value;
    }

    public static string UiLanguage(this ClaimsPrincipal principal) {
        return principal.FindFirst("language")?.Value ?? "en";
    }

    public static string RegionalFormat(this ClaimsPrincipal principal) {
        return principal.FindFirst("region")?.Value ?? "en";
    }

    /// <summary>
    /// Parsed lazily: a claim "12:Admins" gives Id 12 and Name "Admins", and a malformed claim
    /// throws only when the sequence is walked.
    /// </summary>
    public static IEnumerable<UsmEntityId> Groups(this ClaimsPrincipal principal) {
        return principal.FindAll("group").Select(c => UsmEntityId.Parse(c.Value));
    }

    public static IEnumerable<int> GroupIds(this ClaimsPrincipal principal) {
        return principal.Groups().Select(g => g.Id);
    }

    public static bool IsInGroup(this ClaimsPrincipal principal, int groupId) {
        return principal.GroupIds().Contains(groupId);
    }

    public static IEnumerable<string> GroupNames(this ClaimsPrincipal principal) {
        return principal.Groups().Select(g => g.Name);
    }
    /// <summary>
    /// Names match ignoring case, so "admins" finds the group "Admins".
    /// </summary>
    public static bool IsInGroup(this ClaimsPrincipal principal, string groupName) {
        return principal.GroupNames().Contains(groupName, StringComparer.OrdinalIgnoreCase);
    }

    public static IEnumerable<UsmEntityId> Roles(this ClaimsPrincipal principal) {
        return principal.FindAll("role").Select(c => UsmEntityId.Parse(c.Value));
    }

    public static IEnumerable<int> RoleIds(this ClaimsPrincipal principal) {
        return principal.Roles().Select(r => r.Id);
    }

    public static bool IsInRole(this ClaimsPrincipal principal, int roleId) {
        return principal.RoleIds().Contains(roleId);
    }

    public static IEnumerable<string> RoleNames(this ClaimsPrincipal principal) {
        return principal.Roles().Select(r => r.Name);
    }
    public static bool IsInRole(this ClaimsPrincipal principal, string roleName) {
        return principal.RoleNames().Contains(roleName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads one comma-separated claim, not one claim per code. Entries are not trimmed, so "A, B"
    /// yields "A" and " B", and " B" does not match "B".
    /// </summary>
    public static IEnumerable<string> FunctionCodes(this ClaimsPrincipal principal) {
        return principal.FindFirst("functionCodes")?.Value.Split(',') ?? Enumerable.Empty<string>();
    }
    public static bool HasFunction(this ClaimsPrincipal principal, string functionCode) {
        return principal.FunctionCodes().Contains(functionCode, StringComparer.OrdinalIgnoreCase);
    }

    public static string SessionId(this ClaimsPrincipal principal) {
        return principal.FindFirst("sessionId")?.Value;
    }
    /// <summary>
    /// The claim holds whole seconds. For example, "900" gives 15 minutes; a missing or unparsable
    /// claim gives TimeSpan.Zero.
    /// </summary>
    public static TimeSpan SessionTimeout(this ClaimsPrincipal principal) {
        return TimeSpan.FromSeconds(int.TryParse(principal.FindFirst("sessionTimeout")?.Value, out int seconds)
            ? seconds
            : 0);
    }
    /// <summary>
    /// The value is Unix seconds under the name that JwtMapping assigns to the JWT exp claim. A
    /// missing or unparsable claim gives the Unix epoch.
    /// </summary>
    public static DateTimeOffset SessionExpires(this ClaimsPrincipal principal) {
        return DateTimeOffset.FromUnixTimeSeconds(long.TryParse(principal.FindFirst("sessionExpires")?.Value, out long expires)
            ? expires
            : 0);
    }

    public static string AuthenticationType(this ClaimsPrincipal principal) {
        return principal.FindFirst("authType")?.Value;
    }
    public static string AuthenticationProvider(this ClaimsPrincipal principal) {
        return principal.FindFirst("authProvider")?.Value;
    }

    public static IEnumerable<LicenseClaimValue> Licenses(this ClaimsPrincipal principal) {
        return principal.FindAll("license").Select(c => LicenseClaimValue.Parse(c.Value));
    }

    /// <summary>
    /// Returns the first license whose module matches ignoring case, or null when none matches.
    /// </summary>
    public static LicenseClaimValue License(this ClaimsPrincipal principal, string moduleCode) {
        return principal.Licenses().FirstOrDefault(c => c.Module.Equals(moduleCode, StringComparison.OrdinalIgnoreCase));
    }
}
