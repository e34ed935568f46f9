using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Extensions;

/// <summary>
/// Base of the loaders for one extension contract T: TryLoad takes an assembly that has concrete
/// classes implementing T and keeps those types; CreateExtensions creates each type through its
/// parameterless constructor and wraps it for the engine with Create.
/// </summary>
public abstract class ExtensionLoader<T> : IExtensionLoader where T : class
{
    private readonly ILogger _logger;
    private readonly List<Type> _extensionTypes = new();

    protected ExtensionLoader(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// An assembly whose types cannot be loaded (a missing dependency) is logged and not taken.
    /// </summary>
    public bool TryLoad(Assembly assembly)
    {
        Type[] assemblyTypes;
        try
        {
            assemblyTypes = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            _logger.LogError(exception, "Unable to load the types of '{extensionPath}'.", assembly.Location);
            return false;
        }

        var types = assemblyTypes.Where(type => typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract).ToArray();
        foreach (var type in types)
            _logger.LogDebug("Found extension '{extensionType}' in '{extensionPath}'.", type.FullName, assembly.Location);

        _extensionTypes.AddRange(types);
        return types.Length > 0;
    }

    public IEnumerable<IWorkflowExtension> CreateExtensions()
        => _extensionTypes.Select(type => Create((T)Activator.CreateInstance(type)!)).ToArray();

    protected abstract IWorkflowExtension Create(T extension);
}
