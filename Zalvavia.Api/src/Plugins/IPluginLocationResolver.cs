/*
 * Supplies the folder paths that plugins are to be looked up in.
 */
using System.Collections.Generic;

namespace Zalvavia.Api.Plugins
{
    public interface IPluginLocationResolver
    {
        IEnumerable<string> PluginFolders { get; }
    }
}
