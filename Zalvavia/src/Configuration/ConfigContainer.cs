using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Configuration.Secrets;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Registry of configuration sources keyed by the full name of the type each one handles; all
    /// typed calls are routed to the matching source.
    /// </summary>
    public class ConfigContainer : IConfigContainer
    {
        private readonly IConfigFileSystem _fileSystem;
        private readonly Dictionary<string, IConfigSource> _sources;
        private Lazy<IVariableResolver> _resolverLazy;

        public IConfigFileSystem FileSystem => _fileSystem;

        /// <summary>
        /// Null when no secret service provider was given, or when the provided service is not
        /// configured.
        /// </summary>
        public IVariableResolver VariableResolver => _resolverLazy?.Value;

        public ConfigContainer(IConfigFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _sources = new Dictionary<string, IConfigSource>();
        }

        public ConfigContainer(IConfigFileSystem fileSystem, IEnumerable<IConfigSource> sources)
            : this(fileSystem)
        {
            foreach (var source in sources)
            {
                Register(source);
            }
        }

        /// <summary>
        /// The secret service is requested only on the first VariableResolver access, and the
        /// result, including null, is kept for the container's lifetime.
        /// </summary>
        public ConfigContainer(IConfigFileSystem fileSystem, IEnumerable<IConfigSource> sources, Func<ISecretService> provideSecretService)
            : this(fileSystem, sources)
        {
            _resolverLazy = new Lazy<IVariableResolver>(() =>
            {
                var secretService = provideSecretService();
                if (!secretService.IsConfigured)
                    return null;

                return new VariableResolver(secretService);
            });
        }

        /// <summary>
        /// A null source is ignored. A second source for the same TypeName throws ArgumentException
        /// before Attach, so a rejected source is never attached.
        /// </summary>
        public void Register(IConfigSource source)
        {
            if (source == null)
            {
                return;
            }

            if (_sources.ContainsKey(source.TypeName))
            {
                throw new ArgumentException($"A configuration source for type {source.TypeName} is already registered.", nameof(source));
            }

            // The source is attached before being added, so if Attach throws the source stays
            // unregistered.
            source.Attach(this);

            _sources.Add(source.TypeName, source);
        }

        /// <summary>
        /// Reads a config object from the file system.
        /// </summary>
        /// <typeparam name="T">The type of the object being read.</typeparam>
        /// <param name="name">The name of the object being read. If null, the default is used.</param>
        /// <returns>The config object.</returns>
        public T Read<T>(string name = null)
        {
            // The cast throws InvalidCastException if the source returns an object that is not a
            // T.
            return (T)GetSource<T>().Read(name);
        }

        /// <summary>
        /// Writes a config object to the file system.
        /// </summary>
        /// <param name="obj">The object being written.</param>
        /// <param name="name">The name of the object being written. If null, the default is used.</param>
        public void Write<T>(T obj, string name = null)
        {
            GetSource<T>().Write(obj, name);
        }

        /// <summary>
        /// Gets a config object from either memory or the file system.
        /// </summary>
        /// <typeparam name="T">The type of the object being retreived.</typeparam>
        /// <param name="name">The name of the object to retreive. If null, the default is used.</param>
        /// <returns>The config object.</returns>
        public T Get<T>(string name = null)
        {
            return (T)GetSource<T>().Get(name);
        }

        /// <summary>
        /// Forces the object that is in memory to be thrown out. This forces an object to
        /// be re-read from the file system the next time it is accessed.
        /// </summary>
        /// <param name="name">The name of the object to clear. If null, the default is used.</param>
        public void ClearCache<T>(string name = null)
        {
            GetSource<T>().ClearCache(name);
        }

        /// <summary>
        /// Finds all matching object names of a specific type.
        /// </summary>
        /// <returns>A list of object names.</returns>
        public IEnumerable<string> Find<T>()
        {
            return GetSource<T>().Find();
        }

        /// <summary>
        /// Looks up by typeof(T).FullName, so registration only matches when the source's TypeName
        /// equals that full name.
        /// </summary>
        public bool Contains<T>()
        {
            return _sources.ContainsKey(typeof(T).FullName);
        }

        public bool TryGetSource<T>(out IConfigSource source)
        {
            return _sources.TryGetValue(typeof(T).FullName, out source);
        }

        /// <summary>
        /// Throws ArgumentException for an unregistered type, so Read, Write, Get, ClearCache and
        /// Find all fail the same way.
        /// </summary>
        private IConfigSource GetSource<T>()
        {
            if (!_sources.TryGetValue(typeof(T).FullName, out IConfigSource source))
            {
                throw new ArgumentException("Unknown configuration type: " + typeof(T).FullName);
            }

            return source;
        }
    }
}
