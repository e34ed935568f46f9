/*
 * Indexes upgrade scripts by provider and then by schema name, ignoring case in schema names,
 * after parsing each file name with UpgradeScript.TryCreate. GetScripts takes one schema's scripts
 * for a provider and keeps those at or above the current version and within the target. It then
 * follows them as a chain from version to version. The chain must begin at the current version
 * and, when a target is given, end at it; otherwise the request is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Data.Schema
{
    public class UpgradeScriptRepository
    {
        readonly Dictionary<DbProvider, Dictionary<string, List<UpgradeScript>>> _scripts;

        public UpgradeScriptRepository(IEnumerable<string> fileNames)
        {
            _scripts = new Dictionary<DbProvider, Dictionary<string, List<UpgradeScript>>>();

            // File names that do not parse as upgrade scripts are skipped.
            foreach (var script in fileNames.Select(UpgradeScript.TryCreate).Where(s => s != null))
            {
                if (!_scripts.ContainsKey(script!.Provider))
                {
                    _scripts[script.Provider] = new Dictionary<string, List<UpgradeScript>>(StringComparer.OrdinalIgnoreCase);
                }

                if (!_scripts[script.Provider].ContainsKey(script.SchemaName))
                {
                    _scripts[script.Provider][script.SchemaName] = new List<UpgradeScript>();
                }

                _scripts[script.Provider][script.SchemaName].Add(script);
            }
        }

        public UpgradeScript[] GetScripts(
            DbProvider provider,
            string schemaName,
            Version currentVersion,
            Version? targetVersion = null)
        {
            if (_scripts.TryGetValue(provider, out var schemaScripts) && schemaScripts.TryGetValue(schemaName, out var scripts))
            {
                // Example: scripts 1.0→1.1, 1.1→1.2 and 1.2→2.0 with current version 1.1 and
                // target 1.2 keep only 1.1→1.2.
                var result = scripts
                    .Where(s => s.VersionFrom >= currentVersion && (targetVersion is null || s.VersionTo <= targetVersion))
                    .OrderBy(s => s.VersionFrom).ToArray();

                if (result.Length == 0)
                {
                    return result;
                }

                // Linking follows each VersionTo to a matching VersionFrom; scripts that are not
                // on that path are dropped.
                result = GetChain(result).ToArray();

                // The filter also keeps scripts that start above the current version, so a missing
                // script for the current version is caught here.
                if (result[0].VersionFrom != currentVersion)
                {
                    throw new ArgumentException($"Unknown current version {currentVersion} of schema '{schemaName}' / provider '{provider}'");
                }

                if (targetVersion is not null && result[^1].VersionTo != targetVersion)
                {
                    throw new ArgumentException($"Unknown target version {targetVersion} of schema '{schemaName}' / provider '{provider}'");
                }

                return result;
            }

            // An unknown provider or schema yields an empty array instead of an error.
            return new UpgradeScript[0];
        }

        /// <summary>
        /// Sorts for correct order.
        /// Should find the correct chain of versions starting with the first element of the array.
        /// </summary>
        IEnumerable<UpgradeScript> GetChain(UpgradeScript[] scripts)
        {
            UpgradeScript? script = scripts[0];
            while (script != null)
            {
                yield return script;
                // When several scripts start at the same version, the one listed first is taken,
                // which follows file-name order because OrderBy is stable.
                script = scripts.FirstOrDefault(s => script.VersionTo == s.VersionFrom);
            }
        }
    }
}
