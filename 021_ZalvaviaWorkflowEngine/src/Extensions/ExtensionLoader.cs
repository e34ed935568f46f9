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

    public bool TryLoad(Assembly assembly)
    {
        var types = assembly.GetTypes().Where(type => typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract).ToArray();
        foreach (var type in types)
            _logger.LogDebug("Found extension '{extensionType}' in '{extensionPath}'.", type.FullName, assembly.Location);

        _extensionTypes.AddRange(types);
        return types.Length > 0;
    }

    public IEnumerable<IWorkflowExtension> CreateExtensions()
        => _extensionTypes.Select(type => Create((T)Activator.CreateInstance(type)!)).ToArray();

    protected abstract IWorkflowExtension Create(T extension);
}
