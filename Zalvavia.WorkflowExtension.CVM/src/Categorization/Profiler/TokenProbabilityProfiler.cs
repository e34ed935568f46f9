/*
 * Builds a probability profile from text. Tokens are counted and sorted from most to least
 * frequent, then cut to maxCount if it is positive. Each count is then divided by the total of the
 * kept counts.
 */
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Profiler;

public class TokenProbabilityProfiler(int maxCount = 0) : IProfiler<TokenProbabilityProfile>
{
	public TokenProbabilityProfile CreateProfile(string name, ITokenizer tokenizer, string text)
	{
		var groupedTokens = tokenizer.Tokenize(text)
									 .GroupBy(token => token)
									 .OrderBy(tokenCount => tokenCount.Count())
									 .Reverse();

		// The groups are turned into an array once, so the total and the projection below don't
		// repeat the grouping.
		var listTokens = groupedTokens as IGrouping<string, string>[] ?? groupedTokens.ToArray();

		if (maxCount > 0)
		{
			listTokens = listTokens.Take(maxCount).ToArray();
		}

		// The total covers only the kept tokens, so their probabilities sum to 1. With maxCount 1
		// and tokens a, a, b, token a gets 2/2 = 1.0. An empty token list skips the division.
		var totalTokenCount = listTokens.Aggregate(0L, (l, grouping) => l + grouping.Count());
		return new TokenProbabilityProfile(name, listTokens.Select(tokenCount => new TokenProbability(tokenCount.Key, (double)tokenCount.Count() / totalTokenCount)).ToList());
	}
}
