/*
 * Returns an IReportStorage, which is IDisposable, for an engine container.
 */
#region

#endregion

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
	public interface IReportStorageFactory
	{
		IReportStorage Create(IEngineContainer engine);
	}
}
