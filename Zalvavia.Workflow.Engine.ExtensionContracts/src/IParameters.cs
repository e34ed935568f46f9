/*
 * Read access to named parameters as raw objects, plain strings or resolved strings, with a
 * regex-scope flag and an optional value for legacy profiles.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IParameters
    {
        IEnumerable<string> Names { get; }
        string GetParameter(string name, string valueForLegacyProfiles = null);
        string GetParameterResolved(string name, bool isRegexScope);
        string GetParameterResolved(string name, bool isRegexScope, string valueForLegacyProfiles);
        object GetParameterRaw(string name, object valueForLegacyProfiles = null);
    }
}
