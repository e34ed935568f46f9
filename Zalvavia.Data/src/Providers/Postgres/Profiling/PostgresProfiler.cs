using System.Data.Common;
using Zalvavia.Data.Profiling;
using Zalvavia.Data.Providers.Postgres.Schema;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Profiling
{
    /// <summary>
    /// All profiling operations do nothing on PostgreSQL.
    /// </summary>
    public class PostgresProfiler : DbProfiler
    {
        public PostgresProfiler(string schemaName)
            : base(schemaName)
        {
        }

        /// <summary>
        /// Ensure that all stored procedures, views etc. are exist or can be compiled, even with errors.
        /// </summary>
        /// <param name="connectionString"></param>
        public override void Setup(string connectionString)
        {
            // Not supported for PostgreSQL.
        }

        /// <summary>
        /// Prepare the environment for profiling, e.g., delete all previous profiling results.
        /// </summary>
        /// <param name="connectionString"></param>
        public override void Initialize(string connectionString)
        {
        }

        /// <summary>
        /// -1 is returned as the run id to show that no profiling run was started.
        /// </summary>
        public override int Start(DbConnection connection)
        {
            // Not supported for PostgreSQL.
            return -1;
        }

        public override void Stop(DbConnection connection, int runId)
        {
        }
    }
}
