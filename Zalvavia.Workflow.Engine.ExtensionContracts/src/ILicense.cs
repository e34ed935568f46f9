/*
 * Read access to license values by key, with an optional default, and a solution-license flag.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface ILicense
    {
        bool IsSolutionLicense { get; }
        
        IReadOnlyDictionary<string, string> GetLicenseValues();
        string GetLicenseValue(string key, string defaultValue = null);
    }
}
