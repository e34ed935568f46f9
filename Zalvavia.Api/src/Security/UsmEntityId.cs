/*
 * Parses and formats group and role entries stored as id:name claim strings.
 */
using System;

namespace Zalvavia.Api.Security;

public class UsmEntityId {
    public int Id { get; set; }
    public string Name { get; set; }

    public override string ToString() {
        return $"{Id}:{Name}";
    }

    public static UsmEntityId Parse(string value) {
        if (value == null) {
            throw new ArgumentNullException(nameof(value));
        }

        // Splits at the first colon only, so "7:a:b" gives Id 7 and Name "a:b", and "7:" gives an
        // empty Name.
        string[] parts = value.Split(new[] { ':' }, 2);
        if (parts.Length != 2 || !int.TryParse(parts[0], out int id)) {
            throw new ArgumentException("Malformed UsmEntityId string.");
        }

        return new UsmEntityId {
            Id = id,
            Name = parts[1]
        };
    }
}
