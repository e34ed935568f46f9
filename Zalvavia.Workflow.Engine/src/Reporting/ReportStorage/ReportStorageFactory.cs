using System.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Configuration;
using Zalvavia.Configuration;

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
	/// <summary>
	/// Gives the database report storage where the configuration names a database: system.config
	/// turns it on (jobhandler_svc_save_results_in_database) and the Foundation configuration names
	/// the database (Foundation/CurrentConfig/database.xml, its default connection, read by
	/// ConfigureZalvaviaDatabaseConnection). Otherwise Create returns null and the reporting keeps
	/// its results in files only.
	/// </summary>
	public class ReportStorageFactory(IOptions<ConnectionStringSettings> connectionString, ILoggerFactory loggerFactory) : IReportStorageFactory
	{
		public IReportStorage Create(IEngineContainer engine)
		{
			if (!engine.Configuration.SaveResultsInDatabase
			    || !engine.Configuration.ConfigFileSystem.FileExists(Path.Combine(ZalvaviaConfigPath.CurrentConfig, DatabaseOptions.ConfigFileName)))
				return null;

			return new ZalvaviaDataReportStorage(connectionString.Value, loggerFactory.CreateLogger<ZalvaviaDataReportStorage>());
		}
	}
}
