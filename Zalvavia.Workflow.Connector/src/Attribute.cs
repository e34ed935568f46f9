/*
 * Holds a key and values snapshotted into an array; unset values read back empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Workflow.Connector;

public class Attribute
{
    private readonly object?[]? _value;

    public required string Key { get; init; }

    public IEnumerable<object?> Value
    {
        get => _value ?? [];
        init => _value = value?.ToArray();
    }
}
