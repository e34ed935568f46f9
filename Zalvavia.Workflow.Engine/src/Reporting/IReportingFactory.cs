/*
 * Creates an IReporting for an engine, with a createReport flag.
 */
#region

#endregion

namespace Zalvavia.Workflow.Engine.Reporting
{
	public interface IReportingFactory
	{
		IReporting Create(IEngineContainer engine, bool createReport);
	}
}
