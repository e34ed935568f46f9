/*
 * Holds a keyword attached to a leaf; GroupId and KeywordType must be set when it is created.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class LeafKeyword
{
	public long LeafId { get; set; }
	public long Id { get; set; }
	public required int GroupId { get; set; }
	public required string KeywordType { get; set; }
	public string Type { get; set; }
	public string Value { get; set; }

	/// <summary>
	/// An empty Value still counts.
	/// </summary>
	public bool IsSenderDefined()
	{
		return Value is not null;
	}
}
