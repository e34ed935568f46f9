namespace Zalvavia.Data.Providers.Oracle.Profiling
{
	using System.Data.SqlTypes;
	using Zalvavia.Data.Schema;

	/// <summary>
	/// Provides an instrumentation engine for code profiling purposes (PL/SQL).
	/// </summary>
	public class OracleProfiler : OracleProfilerBase
	{
		/// <summary>
		/// Initializes a new instance of the OracleProfiler class.
		/// </summary>
		public OracleProfiler(string schemaName) : base(schemaName, new OracleExtProviderFactory())
		{
		}
	}
}
