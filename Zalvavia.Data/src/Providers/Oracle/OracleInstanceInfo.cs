using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Zalvavia.Data.Providers.Oracle
{
    /// <summary>
    /// Provides general information about an Oracle instance.
    /// </summary>
    public class OracleInstanceInfo : DbInstanceInfo
    {
        /// <summary>
        /// Gets the default schema name on the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The name of the default schema.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null.</exception>
        public override string GetDefaultSchemaName(DbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            DbConnectionStringBuilder cs = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };

            // The default schema is taken as the upper-cased User ID from the connection string; a
            // missing User ID key throws.
            return cs["User ID"].ToString().ToUpper();
        }

        /// <summary>
        /// Gets a collection of schema names defined in the scope of the specified connection.
        /// </summary>
        /// <param name="connection">The connection to the Oracle instance.</param>
        /// <returns>The collection of schema names on the Oracle instance.</returns>
        public override IEnumerable<string> GetSchemaNames(DbConnection connection)
        {
            // Schemas whose names start or end with SYS are treated as internal and left out.
            return GetAllSchemaNames(connection).Where(n => !n.StartsWith("SYS") && !n.EndsWith("SYS"));
        }

        /// <summary>
        /// Gets a collection of schema names defined in the scope of the specified connection, including internal
        /// schemas such as SYS and SYSTEM.
        /// </summary>
        /// <param name="connection">The connection to the Oracle instance.</param>
        /// <returns>The collection of schema names on the Oracle instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="connection"/> is null.</exception>
        public override IEnumerable<string> GetAllSchemaNames(DbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            var names = new List<string>();

            // The names come from the provider's "Users" metadata collection.
            foreach (System.Data.DataRow row in connection.GetSchema("Users").Rows)
            {
                names.Add(row["NAME"].ToString());
            }

            return names;
        }
    }
}
