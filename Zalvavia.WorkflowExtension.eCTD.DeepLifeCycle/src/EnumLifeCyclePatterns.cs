/*
 * Names seven life-cycle patterns, numbered one to seven, matching report keys.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
	internal enum EnumLifeCyclePatterns
	{
		AppendOnAppend = 1,
		BranchingAppend = 2,
		BranchingDelete = 3,
		BranchingReplace = 4,
		MultipleDelete = 5,
		OperationOnDeleted = 6,
		BranchingAppendStf = 7
	}
}
