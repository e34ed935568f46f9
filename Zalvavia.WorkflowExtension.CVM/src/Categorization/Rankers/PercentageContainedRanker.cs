/*
 * Scores a count profile against each category by the share of the profile's token occurrences
 * whose tokens also appear in the category. Categories are returned from highest to lowest score.
 */
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

// ReSharper disable IdentifierTypo

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Rankers;

public class PercentageContainedRanker : IRanker<TokenCountProfile>
{
	public List<Tuple<TokenCountProfile, double>> Rank(IEnumerable<TokenCountProfile> categories, TokenCountProfile profile)
	{
		return categories.Select(category => Tuple.Create(category, Similarity(category, profile))).OrderBy(tuple => tuple.Item2).Reverse().ToList();
	}

	public double Similarity(TokenCountProfile profileA, TokenCountProfile profileB)
	{
		var expectedTokens = profileA?.Tokens?.Select(expectedToken => expectedToken.Token);

		// Adds up B's counts for tokens found in A and divides by the sum of all of B's counts.
		// For B {x:3, y:1} with only x in A, the result is 3/4 = 0.75. An empty B gives 0/0, which
		// is NaN.
		return (double)(profileB?.Tokens?.Aggregate(0, (int i, TokenCount actualToken) => expectedTokens.Contains(actualToken.Token) ? i + actualToken.Count : i)) /
		       profileB.Tokens.Aggregate(0, (int i, TokenCount tuple) => i + tuple.Count);
	}
}
