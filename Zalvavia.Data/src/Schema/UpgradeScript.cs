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
        /// Expects names like "Provider_Schema_From_x_To" with at least five parts: the last part is
        /// To and the third from last is From. For example, "Postgres_app_1.0_to_1.1" gives provider
        /// Postgres, schema "app", from 1.0 and to 1.1.
        /// </summary>
        public static UpgradeScript? TryCreate(string fileName)
        {
            var nameParts = Path.GetFileNameWithoutExtension(fileName)?.Split('_');
            if (nameParts is { Length: >= 5 }
                && Enum.TryParse<DbProvider>(nameParts[0], true, out var provider)
                && Version.TryParse(nameParts[^3], out var versionFrom)
                && Version.TryParse(nameParts[^1], out var versionTo))
            {
                return new UpgradeScript
                {
                    FileName = fileName,
                    Provider = provider,
                    SchemaName = string.Join("_", nameParts.Skip(1).Take(nameParts.Length - 4)),
                    VersionFrom = versionFrom,
                    VersionTo = versionTo
                };
            }

            return null;
        }
    }
}
