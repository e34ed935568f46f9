/*
 * Declares loading of a whole Profile from a path and stream, and of one module.
 */
#region

using System.IO;

#endregion

namespace Zalvavia.Workflow.Engine.Profiles.Readers
{
    public interface IProfileReader
    {
        Profile LoadProfile(string path, Stream stream, IEngineContainer engine);
        IWorkflowCompositeItem LoadModule(IEngineContainer engine, string path, bool isLoopContext);
    }
}
