namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

/* It doesn't use ValueCode and ValueCodeSystem, because it is used for sorting Keywords in ContextOfUse,
this means that it will be used on ContextOfUse's Keywords. */
internal class ContextOfUseKeywordCodeSystemEqualityComparer : IEqualityComparer<ContextOfUseKeyword>
{
	/// <summary>
	/// Two nulls are equal; a null and a non-null never are.
	/// </summary>
	public bool Equals(ContextOfUseKeyword couKeyword1, ContextOfUseKeyword couKeyword2)
	{
		if (couKeyword1 == null && couKeyword2 == null)
		{
			return true;
		}
		else if (couKeyword1 == null || couKeyword2 == null)
		{
			return false;
		}

		return couKeyword1.CodeSystemEquals(couKeyword2);
	}

	public int GetHashCode(ContextOfUseKeyword couKeyword)
	{
		// Predefined keywords hash without the version, so keywords differing only in code system
		// version land in the same bucket.
		if (!couKeyword.IsPreDefined)
		{
			return couKeyword.CodeSystem.GetHashCode();
		}

		return couKeyword.CodeSystemWithoutVersion().GetHashCode();
	}
}
