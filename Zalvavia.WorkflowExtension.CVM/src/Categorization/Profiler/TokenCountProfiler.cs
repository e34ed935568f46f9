/*
 * Builds a count profile from text. It tokenizes the text, counts each distinct token, and sorts
 * the tokens from highest to lowest count. If maxCount is set, it keeps only the first maxCount
 * entries.
 */
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Profiler;

public class TokenCountProfiler(int maxCount = 0) : IProfiler<TokenCountProfile>
{
	public TokenCountProfile CreateProfile(string name, ITokenizer tokenizer, string text)
	{
		var groupedTokens = tokenizer.Tokenize(text)
									 .GroupBy(token => token)
									 .OrderBy(tokenCount => tokenCount.Count())
									 .Reverse();

		// A maxCount of zero or less keeps every token.
		if (maxCount > 0)
		{
			groupedTokens = groupedTokens.Take(maxCount);
		}

		return new TokenCountProfile(name, groupedTokens.Select(tokenCount => new TokenCount(tokenCount.Key, tokenCount.Count())).ToList());
	}
}
