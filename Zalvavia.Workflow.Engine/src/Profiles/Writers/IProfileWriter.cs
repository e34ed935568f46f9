/*
 * Declares saving an engine's Profile to a file, with two flags.
 */
#region


#endregion

namespace Zalvavia.Workflow.Engine.Profiles.Writers
{
    public interface IProfileWriter
    {
        void SaveProfile(IEngineContainer engine, Profile profile, string file, bool resolveLinkedTo, bool updateResX);
    }
}
