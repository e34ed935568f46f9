using System;

namespace Zalvavia.Api.Security;

public class ZalvaviaAuthHeader {
    public const string Name = "Authorization";
    public const string AuthType = "Zalvavia";
    public string Parameter { get; }

    public ZalvaviaAuthHeader(string parameter) {
        Parameter = parameter;
    }

    public static bool TryParse(string value, out ZalvaviaAuthHeader header) {
        // The scheme match ignores case, and exactly one space must follow it. "zalvavia abc"
        // parses, but "Zalvavia" alone does not.
        if (string.IsNullOrWhiteSpace(value) || !value.StartsWith(AuthType + " ", StringComparison.OrdinalIgnoreCase)) {
            header = null;
            return false;
        }

        // Takes everything after "Zalvavia " unchanged; further leading spaces are kept.
        header = new ZalvaviaAuthHeader(value[(AuthType.Length + 1)..]);
        return true;
    }

    public override string ToString() {
        // Always writes the canonical casing of the scheme, whatever casing was parsed.
        return AuthType + " " + Parameter;
    }
}
