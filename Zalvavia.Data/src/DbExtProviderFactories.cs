using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Zalvavia.Data
{
    /// <summary>
    /// Provides a list of available extended <see cref="DbExtProviderFactory"/> instances.
    /// </summary>
    public static class DbExtProviderFactories
    {
        private static readonly List<DbExtProviderFactory> _factories;
        private static readonly Dictionary<string, DbExtProviderFactory> _factoriesByName;
        private static readonly Dictionary<string, DbExtProviderFactory> _factoriesByAlias;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static DbExtProviderFactories()
        {
            _factories = new List<DbExtProviderFactory>();

            _factoriesByName = new Dictionary<string, DbExtProviderFactory>(StringComparer.InvariantCultureIgnoreCase);
            _factoriesByAlias = new Dictionary<string, DbExtProviderFactory>(StringComparer.InvariantCultureIgnoreCase);

            InitializeFactoryInfos();
        }

        public static IEnumerable<string> ProviderAliases => _factoriesByAlias.Keys;

        public static IEnumerable<string> ProviderNames => _factoriesByName.Keys;

        /// <summary>
        /// Gets a <see cref="DbExtProviderFactory"/> instance with the given name.
        /// </summary>
        /// <param name="providerName">Name of the provider to obtain.</param>
        /// <returns>Instance of the named <see cref="DbExtProviderFactory"/>.</returns>
        public static DbExtProviderFactory GetFactory(string providerName)
        {
            if (providerName == null)
            {
                throw new ArgumentNullException("providerName");
            }

            // Maps the "OracleManaged" name to the "Oracle" alias, so both names select the same
            // factory.
            if (providerName.Equals("OracleManaged", StringComparison.OrdinalIgnoreCase))
            {
                providerName = "Oracle";
            }

            // Full names are tried before short aliases.
            if (_factoriesByName.TryGetValue(providerName, out DbExtProviderFactory result) || 
                _factoriesByAlias.TryGetValue(providerName, out result))
            {
                return result;
            }

            throw new ArgumentException("Provider not available: " + providerName);
        }

        /// <summary>
        /// Discovers instances of all classes derived from <see cref="DbExtProviderFactory"/> and links them together by alias and name.
        /// </summary>
        private static void InitializeFactoryInfos()
        {
            // Only concrete subclasses in this assembly can be created; abstract or otherwise
            // unconstructible types throw and are skipped by the catch below.
            foreach (Type t in typeof(DbExtProviderFactories).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(DbExtProviderFactory))))
            {
                try
                {
                    DbExtProviderFactory factory = (DbExtProviderFactory)Activator.CreateInstance(t);

                    _factories.Add(factory);

                    // assume factory instances are immutable types (i.e., providers and aliases don't change)
                    _factoriesByAlias.Add(factory.ProviderAlias, factory);
                    // A factory whose alias or name is already taken makes Add throw, so it is
                    // skipped but stays in _factories and may remain in the alias map.
                    _factoriesByName.Add(factory.ProviderName, factory);
                }
                catch
                {
                    // skip type
                }
            }
        }
    }
}
