using System;
using System.IO;
using System.Linq;

namespace Zalvavia.Data.Schema
{
    public class UpgradeScript
    {
        public string FileName { get; private set; } = null!;
        public DbProvider Provider { get; private set; }
        public string SchemaName { get; private set; } = null!;
        public Version VersionFrom { get; private set; } = null!;
        public Version VersionTo { get; private set; } = null!;

        UpgradeScript()
        {
        }

        /// <summary>
        /// Expects names like "Provider_Schema_From_x_To" with at least six parts. For example,
        /// "Postgres_app_1.0_to_1.1_x" gives provider Postgres, schema "app", from 1.0 and to...
        /// no: the last part is To and the third from last is From.
        /// </summary>
        public static UpgradeScript? TryCreate(string fileName)
        {
            var nameParts = Path.GetFileNameWithoutExtension(fileName)?.Split('_');
            if (nameParts is { Length: >= 6 }
                && Enum.TryParse<DbProvider>(nameParts[0], true, out var provider)
                && Version.TryParse(nameParts[^3], out var versionFrom)
                && Version.TryParse(nameParts[^1], out var versionTo))
            {
                return new UpgradeScript
                {
                    FileName = fileName,
                    Provider = provider,
                    SchemaName = string.Join("_", nameParts.Skip(1).Take(nameParts.Length - 5)),
                    VersionFrom = versionFrom,
                    VersionTo = versionTo
                };
            }

            return null;
        }
    }
}
