/*
 * Holds one leaf of a submission unit with its keywords, and groups those keywords by GroupId,
 * copying group 0 into every other group.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class Leaf
{
	public long SubmissionUnitIdFk { get; set; }
	public long Id { get; set; }
	public string LeafId { get; set; }
	public string Section { get; set; }
	public string Operation { get; set; }
	public IList<LeafKeyword> Keywords { get; set; } = new List<LeafKeyword>();
	public string DocumentPath { get; set; }
	public string ModifiedFile { get; set; }
	public string LeafTitle { get; set; }

	public Dictionary<int, List<LeafKeyword>> KeywordGroups
	{
		get
		{
			// Lists are rebuilt on each get. Groups 0:[a], 1:[b], 2:[c] give 1:[b,a], 2:[c,a]; a
			// lone group, even group 0, is returned unchanged.
			var groups = Keywords.GroupBy(k => k.GroupId).ToDictionary(g => g.Key, g => g.ToList());
			if (groups.Keys.Count == 0)
			{
				return new Dictionary<int, List<LeafKeyword>>() { {0, []} };
			}
			if (groups.Keys.Count <= 1)
			{
				return groups;
			}

			var senderDefined = groups.Remove(0, out var removedGroup) ? removedGroup : [];
			foreach (var group in groups.Values)
			{
				group.AddRange(senderDefined);
			}
			return groups;
		}
	}

	/// <summary>
	/// A null or empty Section returns false whatever the flag; otherwise the result is whether
	/// starting with ich matches it.
	/// </summary>
	public bool CheckSectionGroup(bool shouldBeInIchSection)
	{
		if (string.IsNullOrEmpty(Section))
		{
			return false;
		}

		return Section.StartsWith("ich") == shouldBeInIchSection;
	}
}
