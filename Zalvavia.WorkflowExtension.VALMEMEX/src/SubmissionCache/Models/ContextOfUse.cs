/*
 * Holds one context of use for a submission unit, with its status flags, document reference,
 * keywords and replaced ids.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class ContextOfUse
{
	public long SubmissionUnitIdFk { get; set; }
	public long Id { get; set; }
	public string IdRoot { get; set; }
	public string IdExtension { get; set; }
	public string Code { get; set; }
	public string StatusCode { get; set; }
	/// <summary>
	/// Exact, case-sensitive match; a null StatusCode makes both IsActive and IsSuspended false.
	/// </summary>
	public bool IsActive => StatusCode == "active";
	public bool IsSuspended => StatusCode == "suspended";
	public string DocumentReferenceIdRoot { get; set; }
	public string DocumentReferenceIdExtension { get; set; }
	public string PriorityNumber { get; set; }
	public bool IsUpdate { get; set; }

	/// <summary>
	/// Starts empty so callers can add keywords without a null check.
	/// </summary>
	public IList<ContextOfUseKeyword> Keywords { get; set; } = new List<ContextOfUseKeyword>();

	public IList<ContextOfUseReplace> Replaces { get; set; } = new List<ContextOfUseReplace>();
}
