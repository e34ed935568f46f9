/*
 * Links a context of use to the root and extension of an id it replaces.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class ContextOfUseReplace
{
	public long ContextOfUseId { get; set; }
	public long Id { get; set; }
	public string ReplaceIdRoot { get; set; }
	public string ReplaceIdExtension { get; set; }
}
