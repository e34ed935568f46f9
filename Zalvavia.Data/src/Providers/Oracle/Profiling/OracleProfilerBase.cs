using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Zalvavia.Data.Profiling;

namespace Zalvavia.Data.Providers.Oracle.Profiling
{
	/// <summary>
	/// PL/SQL profiling through DBMS_PROFILER (results in the PLSQL_PROFILER_* tables).
	/// </summary>
	public abstract class OracleProfilerBase : DbProfiler
	{
		private readonly OracleExtProviderFactory _factory;

		protected OracleProfilerBase(string schemaName, OracleExtProviderFactory factory) : base(schemaName)
		{
			_factory = factory;
		}

		/// <summary>
		/// Compiles the schema's invalid objects; objects with errors stay in place.
		/// </summary>
		public override void Setup(string connectionString)
		{
			Execute(connectionString, "BEGIN DBMS_UTILITY.COMPILE_SCHEMA(schema => :schema, compile_all => FALSE); END;",
				new OracleParameter("schema", SchemaName.ToUpper()));
		}

		/// <summary>
		/// Deletes all previous profiling results.
		/// </summary>
		public override void Initialize(string connectionString)
		{
			Execute(connectionString, "BEGIN DELETE FROM plsql_profiler_data; DELETE FROM plsql_profiler_units; DELETE FROM plsql_profiler_runs; COMMIT; END;");
		}

		public override int Start(DbConnection connection)
		{
			var run = new OracleParameter("run", OracleDbType.Int32, ParameterDirection.Output);
			Execute(connection, "BEGIN DBMS_PROFILER.START_PROFILER(run_comment => :schema, run_number => :run); END;",
				new OracleParameter("schema", SchemaName), run);
			return int.Parse(run.Value.ToString());
		}

		/// <summary>
		/// Stops the session's current run and flushes its data.
		/// </summary>
		public override void Stop(DbConnection connection, int runId)
		{
			Execute(connection, "BEGIN DBMS_PROFILER.STOP_PROFILER; END;");
		}

		private void Execute(string connectionString, string sql, params DbParameter[] parameters)
		{
			using (DbConnection connection = _factory.CreateConnection(connectionString))
			{
				connection.Open();
				Execute(connection, sql, parameters);
			}
		}

		private void Execute(DbConnection connection, string sql, params DbParameter[] parameters)
		{
			using (DbCommand command = _factory.CreateCommand(connection, sql, parameters))
				command.ExecuteNonQuery();
		}
	}
}
