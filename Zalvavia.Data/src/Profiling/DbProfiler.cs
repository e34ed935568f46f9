using System.Data.Common;

namespace Zalvavia.Data.Profiling
{
    /// <summary>
    /// Base of a provider's code profiler (stored procedures, views ...) for one schema.
    /// </summary>
    public abstract class DbProfiler
    {
        protected DbProfiler(string schemaName)
        {
            SchemaName = schemaName;
        }

        /// <summary>
        /// Gets the name of the schema that is profiled.
        /// </summary>
        public string SchemaName { get; }

        /// <summary>
        /// Ensures that all code objects of the schema exist or can be compiled.
        /// </summary>
        public abstract void Setup(string connectionString);

        /// <summary>
        /// Prepares the environment for profiling, e.g. deletes previous profiling results.
        /// </summary>
        public abstract void Initialize(string connectionString);

        /// <summary>
        /// Starts a profiling run on the connection and returns its id.
        /// </summary>
        public abstract int Start(DbConnection connection);

        /// <summary>
        /// Stops the profiling run on the connection.
        /// </summary>
        public abstract void Stop(DbConnection connection, int runId);
    }
}
