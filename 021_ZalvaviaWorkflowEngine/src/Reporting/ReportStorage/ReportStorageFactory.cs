namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
	/// <summary>
	/// Gives no report storage: this build has no database store for reports, so Create returns
	/// null and the reporting keeps its results in files only.
	/// </summary>
	public class ReportStorageFactory : IReportStorageFactory
	{
		public IReportStorage Create(IEngineContainer engine) => null;
	}
}
