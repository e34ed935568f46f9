using System.Data.Common;
using System.Collections.Generic;

namespace Zalvavia.Data
{
    /// <summary>
    /// Represents the base of a database vendor instance information object.
    /// </summary>
    public abstract class DbInstanceInfo
    {
        /// <summary>
        /// Gets the name of the default (user/owner) schema based on the connection context.
        /// </summary>
        /// <param name="connection">Open database connection instance.</param>
        /// <returns>Name of the default database schema.</returns>
        public abstract string GetDefaultSchemaName(DbConnection connection);

        /// <summary>
        /// Gets the list of all non-default schema names on the instance.
        /// </summary>
        /// <param name="connection">Open database connection instance.</param>
        /// <returns>List of database schema names.</returns>
        public abstract IEnumerable<string> GetSchemaNames(DbConnection connection);

        /// <summary>
        /// Gets the list of all schema names on the instance -- including the default schema name.
        /// </summary>
        /// <param name="connection">Open database connection instance.</param>
        /// <returns>List of database schema names.</returns>
        public abstract IEnumerable<string> GetAllSchemaNames(DbConnection connection);
    }
}
