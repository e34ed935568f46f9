/*
 * Finds extension DLLs in the configured directories, loads each one into its own load context,
 * and passes every loaded assembly to loader objects that it finds by reflection in the engine's
 * own assembly. The constructor does all of the discovery and loading, so it must create the
 * loaders before any assembly can be offered to them. Each assembly goes to the loaders in order
 * until one accepts it, and a warning is logged when none does. CreateExtensions then collects the
 * extensions from every loader. When the same DLL file name turns up in more than one place, only
 * the first path found is loaded.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.Extensions.v1;
using Zalvavia.Workflow.Engine.Licensing;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Engine.Extensions
{
    public class WorkflowWorkflowExtensionFactory : IWorkflowExtensionFactory
    {
        private readonly ILogger<WorkflowWorkflowExtensionFactory> _logger;
        private readonly IConfiguration _configuration;
        private readonly IServiceProvider _serviceProvider;
        private readonly IExtensionLoader[] _extensionLoaders;

        public WorkflowWorkflowExtensionFactory(
            ILogger<WorkflowWorkflowExtensionFactory> logger,
            IConfiguration configuration,
            IServiceProvider serviceProvider)
        {
            _logger = logger;
            _configuration = configuration;
            _serviceProvider = serviceProvider;

            // Create the loaders once 
            _extensionLoaders = CreateExtensionLoaders();

            // Load all extensions as assemblies 
            foreach (var extensionAssembly in CreateExtensionPaths()
                         .Select(this.LoadAssembly)
                         .Where(assembly => assembly != null)
                         .Cast<Assembly>())
            {
                // Any stops at the first loader whose TryLoad returns true, so an assembly is
                // claimed by at most one loader and the loaders after it are never asked; the
                // loader order follows the order in which GetTypes returned the types.
                if (_extensionLoaders.Any(extensionLoader => extensionLoader.TryLoad(extensionAssembly)))
                    continue;

                _logger.LogWarning("Unable to load extensions from '{extensionPath}'.", extensionAssembly.Location);
            }
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<IWorkflowExtension> CreateExtensions()
        {
            // Concatenates the extensions of all loaders in loader order, and ToArray gives the
            // caller a fixed collection for this call.
            return _extensionLoaders.SelectMany(loader => loader.CreateExtensions()).ToArray();
        }

        /// <summary>
        ///     Load the extension from its file.
        /// </summary>
        /// <param name="fileName">the filename of the extension assembly</param>
        private Assembly? LoadAssembly(string fileName)
        {
            // Any exception here is logged and turned into null, which the constructor's Where
            // filter removes, so one bad file does not stop the other files from loading.
            try
            {
                var loadContext = new ExtensionAssemblyLoadContext(fileName);
                // The assembly is requested by simple name taken from the file name, e.g.
                // "Zalvavia.WorkflowExtension.Foo.dll" gives "Zalvavia.WorkflowExtension.Foo"; the
                // context is expected to resolve that name to this file.
                return loadContext.LoadFromAssemblyName(new AssemblyName(Path.GetFileNameWithoutExtension(fileName)));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error loading assembly '{fileName}'", fileName);
                return null;
            }
        }

        /// <summary>
        ///     Find all extension-factories.
        /// </summary>
        private IExtensionLoader[] CreateExtensionLoaders()
        {
            // Scans only the executing assembly, which is the engine itself, for concrete types
            // implementing IExtensionLoader; extension assemblies are never searched for loaders,
            // and interfaces drop out because they count as abstract.
            IEnumerable<Type> 
                matches = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => typeof(IExtensionLoader)
                .IsAssignableFrom(t) && !t.IsAbstract);
            // ActivatorUtilities fills constructor parameters from the service provider, for
            // example the ILogger<ExtensionLoader> of the v1 loader; if a dependency cannot be
            // resolved, it throws, and the factory's constructor fails.
            return matches
                .Select(t => (IExtensionLoader)ActivatorUtilities.CreateInstance(_serviceProvider, t))
                .ToArray();
        }

        /// <summary>
        ///     Find all extension assemblies.
        /// </summary>
        private string[] CreateExtensionPaths()
        {
            // Keys are bare file names and values are every full path where that name was found,
            // across all configured directories; this feeds the duplicate report at the end.
            var extensionPaths = new Dictionary<string, List<string>>();

            var result = new List<string>();
            // Directories are handled in configuration order, so when two directories hold a DLL
            // with the same name, the earlier directory wins.
            foreach (string extensionsDirectory in this._configuration.ExtensionDirectories)
            {
                DirectoryInfo directory = new DirectoryInfo(extensionsDirectory);
                if (!directory.Exists) 
                {
                    // We cannot access this directory, so just log it
                    _logger.LogWarning("Unable to access the extensions at {extensionsDirectory}", extensionsDirectory);
                    continue;
                }

                // Iterate of all extensions in the path:
                var extensionFiles = directory.EnumerateFiles("*.dll", SearchOption.AllDirectories)
                    .Where(file => file.Name.StartsWith("Zalvavia.eVExtension", StringComparison.InvariantCultureIgnoreCase) || file.Name.StartsWith("Zalvavia.WorkflowExtension", StringComparison.InvariantCultureIgnoreCase));

                // Only DLLs whose names start with one of the two prefixes, ignoring case, are
                // taken, and subdirectories are searched as well.
                foreach (var file in extensionFiles)
                {
                    // The dictionary uses the default case-sensitive comparer, so names that
                    // differ only in case both count as new; for a repeated name, the extra path
                    // is only recorded. For example, with Zalvavia.WorkflowExtension.Foo.dll in
                    // dirA and dirB, only the dirA path reaches result.
                    if (extensionPaths.ContainsKey(file.Name))
                    {
                        extensionPaths[file.Name].Add(file.FullName);
                        continue;
                    }

                    extensionPaths[file.Name] = new List<string> { file.FullName };
                    result.Add(file.FullName);
                }
            }

            foreach (var extension in extensionPaths)
            {
                // Names seen only once are skipped, so only real duplicates are logged, and only
                // at debug level.
                if (extension.Value.Count <= 1) { continue; }
                _logger.LogDebug("Found multiple instances of extension '{extensionName}': '{extensionPaths}'.", extension.Key, string.Join(',', extension.Value));
            }
               
            return result.ToArray();
        }
    }
}
