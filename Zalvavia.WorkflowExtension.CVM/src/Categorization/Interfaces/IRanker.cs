/*
 * Contract for scoring one profile against another and ordering candidate categories by that
 * score.
 */
namespace Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

public interface IRanker<TProfile>
	where TProfile : IProfile
{
	List<Tuple<TProfile, double>> Rank(IEnumerable<TProfile> categories, TProfile profile);

	double Similarity(TProfile profileA, TProfile profileB);
}
