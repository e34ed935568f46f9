/*
 * Lookups into a profile: activities by id, severities by level, backbone definitions and embedded
 * naming files keyed by string, custom enum values and the root groups.
 */
using System.Collections.Generic;
using System.Xml;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IProfile
    {
        IWorkflowActivity GetActivity(string id);
        ISeverity GetSeverity(int level);
        IReadOnlyDictionary<string, IBackboneDefinition> GetBackboneDefinitions(); 
        IReadOnlyDictionary<string, XmlDocument> GetNamingFilesEmbedded();
        bool TryGetCustomEnum(string key, out List<string> values);
        IEnumerable<IWorkflowCompositeItem> GetRootGroups();
    }
}
