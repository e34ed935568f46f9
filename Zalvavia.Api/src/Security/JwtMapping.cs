/*
 * Renames the JWT exp claim to sessionExpires and lists nbf, iat, aud and iss in a filter set.
 */
using System.Collections.Generic;

namespace Zalvavia.Api.Security;

public static class JwtMapping {
    public static Dictionary<string, string> InboundClaimMap = new() {
        ["exp"] = "sessionExpires",
    };

    public static HashSet<string> InboundClaimFilter = new() {
        "nbf", "iat", "aud", "iss"
    };
}
