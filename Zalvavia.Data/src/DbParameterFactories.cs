using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;

namespace Zalvavia.Data
{
    /// <summary>
    /// Provides cached provider specific parameter factories.
    /// </summary>
    public static class DbParameterFactories
    {
        private static readonly object _SyncRoot = new object();
        private static readonly Dictionary<string, DbParameterFactory> _Factories = new Dictionary<string, DbParameterFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets an implementation of <see cref="DbParameterFactory"/>.
        /// </summary>
        /// <param name="css">Database connection to use for db param lookups.</param>
        /// <returns>An implementation of <see cref="DbParameterFactory"/> against the given schema.</returns>
        public static DbParameterFactory GetFactory(ConnectionStringSettings css)
        {
            if (css == null)
            {
                throw new ArgumentNullException("css");
            }

            return GetFactory(css.ProviderName, css.ConnectionString);
        }

        /// <summary>
        /// Gets an implementation of <see cref="DbParameterFactory"/>.
        /// </summary>
        /// <param name="providerName">Database provider name.</param>
        /// <param name="connectionString">Database connection string.</param>
        /// <returns>An implementation of <see cref="DbParameterFactory"/> against the given schema.</returns>
        internal static DbParameterFactory GetFactory(string providerName, string connectionString)
        {
            DbExtProviderFactory prov = DbExtProviderFactories.GetFactory(providerName);
            DbConnectionStringBuilder csb = prov.CreateConnectionStringBuilder();

            csb.ConnectionString = connectionString;

            // Key by alias plus the normalized connection string, so two differently written
            // strings for the same connection share one factory.
            string key = $"{prov.ProviderAlias}:{csb}";

            // The lock makes the check and create one step, so each key gets one factory even with
            // concurrent callers.
            lock (_SyncRoot)
            {
                if (!_Factories.ContainsKey(key))
                {
                    _Factories[key] = prov.CreateParameterFactory(csb.ConnectionString);
                }

                return _Factories[key];
            }
        }
    }
}
