/*
 * Parses and formats license claim values of the form module:named:level, as read by the principal
 * extensions' Licenses methods.
 */
using System;

namespace Zalvavia.Api.Security;

public class LicenseClaimValue {
    public string Module { get; set; }
    public bool Named { get; set; }
    public int Level { get; set; }

    public override string ToString() {
        return $"{Module}:{Named}:{Level}";
    }

    public static LicenseClaimValue Parse(string value) {
        if (value == null) {
            throw new ArgumentNullException(nameof(value));
        }

        // The limit of 3 keeps any extra colons in the level part, which then fails int parsing.
        // For example, "REP:true:3" gives Module REP, Named true and Level 3.
        string[] parts = value.Split(new[] { ':' }, 3);
        if (parts.Length != 3 || !bool.TryParse(parts[1], out bool named) || !int.TryParse(parts[2], out int level)) {
            throw new ArgumentException("Malformed LicenseClaimValue string.");
        }

        return new LicenseClaimValue {
            Module = parts[0],
            Level = level,
            Named = named
        };
    }
}
