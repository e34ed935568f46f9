/*
 * Profile view for extensions that reads the engine's LoadedProfile afresh on every call, so an
 * existing adapter follows whichever profile the engine has loaded at that moment.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class ProfileAdapter : IProfile
    {
        private Profiles.IProfile Profile => this._engine.LoadedProfile;

        private readonly IEngineContainer _engine;

        public ProfileAdapter(IEngineContainer engine)
        {
            _engine = engine;
        }

        public IWorkflowActivity GetActivity(string id)
        {
            var activity = Profile.GetActivity(id);
            // A missing activity is returned as null instead of being wrapped; otherwise every
            // call builds a new wrapper, so two lookups of the same id give different adapter
            // objects.
            if (activity is null)
                return null;

            return new WorkflowActivityAdapter(activity);
        }

        public ISeverity GetSeverity(int level)
            => Profile.GetSeverity(level);

        public IReadOnlyDictionary<string, IBackboneDefinition> GetBackboneDefinitions()
            => Profile.GetBackboneDefinitions();

        public IReadOnlyDictionary<string, System.Xml.XmlDocument?> GetNamingFilesEmbedded()
            => Profile.NamingFilesEmbedded;

        public bool TryGetCustomEnum(string key, out List<string> values)
            => Profile.TryGetCustomEnum(key, out values);

        /// <summary>
        /// Always asks the profile with the flag set to true, and extensions cannot pass any other
        /// value.
        /// </summary>
        public IEnumerable<IWorkflowCompositeItem> GetRootGroups()
            => Profile.GetRootGroups(true);
    }
}
