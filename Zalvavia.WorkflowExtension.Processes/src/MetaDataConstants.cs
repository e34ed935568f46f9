/*
 * Category and subject labels shared by both process actions for the engine.
 */
namespace Zalvavia.Workflow.Extension.Processes;

public static class MetaDataConstants
{
	public const string Category = "Tools and Utilities";
	public const string SubjectWindowsProcesses = "Windows Processes";
}
