namespace Zalvavia.Workflow.Engine.Logging
{
	/// <summary>
	/// This interface exists so that the <see cref="LogManager"/> instance can be resolved from
	/// the dependency injection system.
	/// </summary>
	public partial interface ILogManager
	{
	}
}
