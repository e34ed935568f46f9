/*
 * Exposes engine settings read-only: a config path, typed lookups with a caller-supplied default,
 * variable-persistence excluded prefixes and a solution-context flag.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration
{
    public interface IConfiguration
    {
        string ConfigPath { get; }
        T Get<T>(string appSettingName, T defaultValue);
        IEnumerable<string> VariablePersistenceExcludedPrefixes { get; }
        bool IsSolutionContext { get; }
    }
}
