using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions;

public interface IParameters : ExtensionContracts.v1.IParameters
{
    /// <summary>
    /// Gets all parameters as an unmodifiable dictionary. Values will be resolved if necessary.
    /// </summary>
    public IReadOnlyDictionary<string, object?> GetParameters();

    /// <summary>
    /// Follows the Try pattern: false when the name is absent, and value may be null even on
    /// success.
    /// </summary>
    public bool TryGetValue(string name, out object? value);
}
