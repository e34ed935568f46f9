/*
 * Contract for one configuration source of a given type name: cached Get, direct Read and Write,
 * listing names, change notification, and attaching to a container.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.Configuration
{
  /// <summary>
  ///   Abstraction of configuration source.
  /// </summary>
  public interface IConfigSource
  {
    string TypeName { get; }
    object Get(string name);
    void ClearCache(string name);
    object Read(string name);
    void Write(object obj, string name);
    IEnumerable<string> Find();
    event EventHandler<ConfigSourceChangedEventArgs> Changed;
    void Attach(IConfigContainer container);
  }
}
