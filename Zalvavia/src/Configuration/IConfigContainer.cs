using System.Collections.Generic;
using Zalvavia.Configuration.Secrets;

namespace Zalvavia.Configuration
{
  /// <summary>
  ///   Manages configuration sources.
  /// </summary>
  public interface IConfigContainer
  {
    /// <summary>
    /// Resolves variables in configuration content using registered secret providers.
    /// </summary>
    IVariableResolver VariableResolver { get; }

    /// <summary>
    ///   Returns configuration container's instance of IConfigFileSystem.
    /// </summary>
    IConfigFileSystem FileSystem { get; }

    /// <summary>
    ///   Registers configuration source.
    /// </summary>
    /// <param name="source">Source to register.</param>
    void Register(IConfigSource source);

    /// <summary>
    ///   Reads and deserializes configuration.
    /// </summary>
    /// <typeparam name="T">Configuration type.</typeparam>
    /// <param name="name">Unique name of the configuration.</param>
    /// <returns>Configuration object.</returns>
    T Read<T>(string name = null);

    /// <summary>
    ///   Returns configuration from the internal cache. If it doesn't exists, reads, it and adds to the cache.
    /// </summary>
    /// <typeparam name="T">Configuration type.</typeparam>
    /// <param name="name">Unique name of the configuration.</param>
    /// <returns>Configuration object.</returns>
    T Get<T>(string name = null);

    /// <summary>
    /// Drops the cached configuration of type T and name so the next Get reads it again.
    /// </summary>
    void ClearCache<T>(string name = null);

    /// <summary>
    ///   Serializes and saves configuration.
    /// </summary>
    /// <typeparam name="T">Configuration type.</typeparam>
    /// <param name="obj">Configuration object.</param>
    /// <param name="name">Unique name of the configuration.</param>
    void Write<T>(T obj, string name = null);

    /// <summary>
    /// Lists the configuration names available for type T.
    /// </summary>
    IEnumerable<string> Find<T>();
    bool Contains<T>();
    /// <summary>
    /// Returns false when no source is registered for T.
    /// </summary>
    bool TryGetSource<T>(out IConfigSource source);
  }
}
