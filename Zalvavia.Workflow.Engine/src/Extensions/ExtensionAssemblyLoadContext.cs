using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Zalvavia.Workflow.Engine.Extensions;

/// <summary>
/// The load context of one extension assembly. An assembly that the engine's default context can
/// load (the contracts, Microsoft.Extensions.* ...) is taken from there, so the types the engine
/// and the extension exchange are the same; the rest is resolved through the extension's
/// .deps.json, else taken from its folder.
/// </summary>
public class ExtensionAssemblyLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;
    private readonly string _directory;

    public ExtensionAssemblyLoadContext(string extensionPath)
        : base(Path.GetFileNameWithoutExtension(extensionPath))
    {
        _resolver = new AssemblyDependencyResolver(extensionPath);
        _directory = Path.GetDirectoryName(Path.GetFullPath(extensionPath))!;
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        try
        {
            return Default.LoadFromAssemblyName(assemblyName);
        }
        catch (Exception exception) when (exception is FileNotFoundException or FileLoadException)
        {
            var path = _resolver.ResolveAssemblyToPath(assemblyName) ?? Path.Combine(_directory, assemblyName.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var path = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        return path == null ? IntPtr.Zero : LoadUnmanagedDllFromPath(path);
    }
}
