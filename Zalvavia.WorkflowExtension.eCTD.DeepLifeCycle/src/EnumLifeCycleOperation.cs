/*
 * Lists four life-cycle operation kinds, numbered one to four.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
	internal enum EnumLifeCycleOperation
	{
		New = 1,
		Append = 2,
		Replace = 3,
		Delete = 4
	}
}
