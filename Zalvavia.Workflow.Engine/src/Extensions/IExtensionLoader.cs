/*
 * Inspects assemblies with TryLoad, reporting success, and creates workflow extensions.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Zalvavia.Workflow.Engine.Extensions;

public interface IExtensionLoader
{
    bool TryLoad(Assembly assembly);

    IEnumerable<IWorkflowExtension> CreateExtensions();
}
