/*
 * Scores probability profiles by starting at 1 and subtracting a penalty for each token of the
 * first profile. The penalty is the token's probability difference from the second profile, or its
 * whole probability when the token is absent there. Categories are returned from highest to lowest
 * score.
 */
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Rankers;

public class TokenPercentageRanker : IRanker<TokenProbabilityProfile>
{
	public List<Tuple<TokenProbabilityProfile, double>> Rank(IEnumerable<TokenProbabilityProfile> categories, TokenProbabilityProfile profile)
	{
		return categories.Select(category => Tuple.Create(category, Similarity(category, profile))).OrderBy(tuple => tuple.Item2).Reverse().ToList();
	}

	public double Similarity(TokenProbabilityProfile profileA, TokenProbabilityProfile profileB)
	{
		var similarity = 1d;

		// Tokens that appear only in profileB are never checked. For A {a:0.5, b:0.5} and B
		// {a:0.75, c:0.25}, the score is 1 - 0.25 - 0.5 = 0.25. Large differences can push the
		// score below zero.
		foreach (var probabilityA in profileA.Tokens)
		{
			var found = false;

			foreach (var probabilityB in profileB.Tokens)
			{
				if (!probabilityA.Token.Equals(probabilityB.Token))
				{
					continue;
				}

				found = true;

				similarity -= Math.Abs(probabilityA.Probability - probabilityB.Probability);
				break;
			}

			if (!found)
			{
				similarity -= probabilityA.Probability;
			}
		}

		return similarity;
	}
}
