using Zalvavia.Workflow.Engine.Extensions;

namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// The parameters of one action run: the profile's values, resolved through the engine with the
/// mod params of the run. A name given twice counts with its first value.
/// </summary>
public class ActionParameters(IEngineContainer engine, IEnumerable<ActionParameter> parameters, ModParams? modParams) : IActionParameters
{
    private readonly ActionParameter[] _parameters = parameters.ToArray();

    public ExtensionContracts.v1.IModParameters? ModParams => modParams;

    public IEnumerable<string> Names => _parameters.Select(parameter => parameter.Name).Distinct();

    public string? GetParameter(string name, string? valueForLegacyProfiles = null)
        => Find(name)?.Value ?? valueForLegacyProfiles;

    /// <summary>A missing parameter gives "", so the actions can trim the result.</summary>
    public string? GetParameterResolved(string name, bool isRegexScope)
        => Resolve(Find(name)?.Value ?? string.Empty, isRegexScope);

    public string? GetParameterResolved(string name, bool isRegexScope, string? valueForLegacyProfiles)
        => Resolve(GetParameter(name, valueForLegacyProfiles), isRegexScope);

    public object? GetParameterRaw(string name, object? valueForLegacyProfiles = null)
        => Find(name) is { } parameter ? parameter.Value : valueForLegacyProfiles;

    public IReadOnlyDictionary<string, object?> GetParameters()
        => Names.ToDictionary(name => name, name => (object?)GetParameterResolved(name, false));

    public bool TryGetValue(string name, out object? value)
    {
        value = GetParameterResolved(name, false);
        return Find(name) != null;
    }

    private ActionParameter? Find(string name) => _parameters.FirstOrDefault(parameter => parameter.Name == name);

    private string? Resolve(string? value, bool isRegexScope)
        => value == null ? null : engine.ResolveVariables(value, isRegexScope, modParams);
}
