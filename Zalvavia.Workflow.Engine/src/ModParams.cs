namespace Zalvavia.Workflow.Engine;

using ExtensionContracts.v1;
using Extensions;
using System.Collections.Concurrent;
using System.Linq;

/// <summary>
/// Provides a container for defining and storing parameters that can be used during the execution of workflows or processes.
/// This can only be used for writing and not for retrieving variables!
/// </summary>
/// <param name="engine">The WorkflowEngine running this job.</param>
public class ModParams(IEngineContainer engine)
    : ConcurrentDictionary<string, object>,
      Extensions.IParameters,
      ExtensionContracts.v1.IParameters,
      ExtensionContracts.v1.IModParameters
{
    /// <summary>
    /// Kept so that DeepClone can create a new instance bound to the same engine; ResolveVariables
    /// is always called with this store as the parameter source.
    /// </summary>
    private readonly IEngineContainer _engine = engine;

    /// <summary>
    /// Returns all parameter names
    /// Warning: This is more expensive than using 'Keys'
    /// </summary>
    public IEnumerable<string> Names => Keys.Order();

    /// <summary>
    /// Initializes a new instance of the <see cref="ModParams"/> class.
    /// </summary>
    /// <param name="engine">Reference to the engine.</param>
    /// <param name="parameters">The parameters to include in the instance.</param>
    public ModParams(IEngineContainer engine, Extensions.IParameters parameters)
        : this(engine)
    {
        // Copies each key as it stands; a name that occurs twice keeps the later value, and values
        // are not copied, so both stores share the same objects.
        foreach (KeyValuePair<string, object> kvp in parameters.GetParameters())
            this[kvp.Key] = kvp.Value;
    }

    /// <summary>
    /// Gets a defined parameter.
    /// </summary>
    /// <param name="name">The name of the parameter to retrieve.</param>
    /// <param name="valueForLegacyProfiles">Optional value to provide. This allows requiring mod param values in manual steps for legacy profiles without breaking existing profiles.</param>
    /// <returns>The value of the parameter, or <see langword="null"/> if the parameter does not exist.</returns>
    public string? GetParameter(string name, string? valueForLegacyProfiles = null)
    {
        // A missing key falls back to the legacy value, but a key stored with a null value returns
        // null and never uses the fallback.
        if (!this.TryGetValue(name, out object? value))
            return valueForLegacyProfiles;

        // Non-string values are turned into text through ToString, so numbers and objects are
        // returned in their default text form.
        return value?.ToString();
    }

    /// <summary>
    /// Gets a defined parameter with variables resolved using the engine.
    /// </summary>
    /// <param name="name">The name of the parameter to retrieve.</param>
    /// <param name="isRegexScope">True if the variables are used in a .NET regular expression.</param>
    /// <returns>The value of the parameter, or <see langword="null"/> if the parameter does not exist.</returns>
    public string? GetParameterResolved(string name, bool isRegexScope)
    {
        // Unlike the overload taking a legacy value, a missing key and a null value are treated
        // the same way here, and resolution is skipped entirely.
        if (!this.TryGetValue(name, out object? value) || value == null)
            return null;

        string? resolved = value.ToString();
        // Guards against a ToString override that returns null, so the engine is never asked to
        // resolve a null string from this path.
        return resolved == null ? null : _engine.ResolveVariables(resolved, isRegexScope, this);
    }

    /// <summary>
    /// Gets a defined parameter with variables resolved using the engine.
    /// </summary>
    /// <param name="name">The name of the parameter to retrieve.</param>
    /// <param name="isRegexScope">True if the variables are used in a .NET regular expression.</param>
    /// <param name="valueForLegacyProfiles">Optional value to provide. This allows requiring mod param values in manual steps for legacy profiles without breaking existing profiles.</param>
    /// <returns>The value of the parameter, or <see langword="null"/> if the parameter does not exist.</returns>
    public string? GetParameterResolved(string name, bool isRegexScope, string? valueForLegacyProfiles)
    {
        string? parameter = GetParameter(name, valueForLegacyProfiles);
        // The parameter may be null when neither the key nor a legacy value exists, and that null
        // is still handed to the engine.
        return _engine.ResolveVariables(parameter, isRegexScope, this);
    }

    /// <summary>
    /// Gets a defined parameter without any processing or conversions.
    /// </summary>
    /// <param name="name">The name of the parameter to retrieve.</param>
    /// <param name="valueForLegacyProfiles">Optional value to provide. This allows requiring mod param values in manual steps for legacy profiles without breaking existing profiles.</param>
    /// <returns>The raw type of the parameter, or <see langword="null"/> if the parameter does not exist.</returns>
    public object? GetParameterRaw(string name, object? valueForLegacyProfiles = null) =>
        !this.TryGetValue(name, out object? value) ? valueForLegacyProfiles : value;

    /// <summary>
    /// Sets a defined parameter with a given value.
    /// </summary>
    /// <param name="key">The key of the parameter to define.</param>
    /// <param name="value">The value to assign to the parameter.</param>
    public void Set(string key, object value) =>
        this[key] = value;

    /// <summary>
    /// Removes a defined parameter.
    /// </summary>
    /// <param name="key">The key of the parameter to remove.</param>
    /// <returns>The value of the removed parameter, or <see langword="null"/> if the parameter does not exist.</returns>
    public object? Remove(string key) =>
        this.TryRemove(key, out object? removed) ? removed : null;

    /// <summary>
    /// Returns a snapshot of all defined parameters.
    /// </summary>
    /// <returns>A dictionary holding the current parameters.</returns>
    public IReadOnlyDictionary<string, object> GetParameters()
    {
        // Copies into a plain dictionary so callers get a fixed view; later Set or Remove calls on
        // this store do not change the returned result.
        Dictionary<string, object> parameters = new();

        // Enumerating a ConcurrentDictionary does not lock it, so entries written by other threads
        // during the loop may or may not be included.
        foreach (KeyValuePair<string, object> kvp in this)
            parameters[kvp.Key] = kvp.Value;

        return parameters;
    }

    /// <summary>
    /// Creates a deep copy of this object.
    /// </summary>
    /// <returns>A new object that is a copy of this object.</returns>
    public ModParams DeepClone()
    {
        // The clone stays bound to the same engine, so variables resolved through it read the
        // clone's own parameters.
        ModParams clone = new(this._engine);

        foreach (KeyValuePair<string, object> kvp in this)
            clone[kvp.Key] = kvp.Value; // Note: clones value's reference

        return clone;
    }
}
