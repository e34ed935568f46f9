/*
 * Holds a named list of token counts in the order the profiler produced them. GetObjectData writes
 * the name and the list under fixed keys, and the serialization constructor reads them back under
 * the same keys.
 */
using System.Runtime.Serialization;
using System.Text;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

/// <summary>
///     Creates tokenized profile of a text.
/// </summary>
[Serializable]
public class TokenCountProfile : IProfile
{
	private TokenCountProfile()
	{
	}

	/// <summary>
	/// These keys are shared by GetObjectData and the serialization constructor. Changing one side
	/// breaks reading data written with the old key.
	/// </summary>
	const string SerialTokens = "TOKENS";
	const string SerialName = "NAME";

	public TokenCountProfile(SerializationInfo info, StreamingContext context)
	{
		Name = info.GetString(SerialName);
		Tokens = (List<TokenCount>)info.GetValue(SerialTokens, typeof(List<TokenCount>));
	}

	public TokenCountProfile(string name, List<TokenCount> tokens)
	{
		Tokens = tokens;
		Name = name;
	}

	public List<TokenCount> Tokens;

	public string Name { get; set; }

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue(SerialName, Name);
		info.AddValue(SerialTokens, Tokens);
	}

	public override string ToString()
	{
		var stringBuilder = new StringBuilder();

		var i = 1;
		// Writes one numbered line per token in list order, for example "1. the : 4".
		foreach (var tokenCount in Tokens)
		{
			stringBuilder.Append(i++).Append(". ").Append(tokenCount.Token).Append(" : ").AppendLine(tokenCount.Count.ToString());
		}

		return stringBuilder.ToString();
	}
}

[Serializable]
public class TokenCount(string token, int count)
{
	/// <summary>
	/// Chains to the primary constructor with an empty token and a zero count.
	/// </summary>
	private TokenCount() : this(string.Empty, 0)
	{
	}

	public string Token { get; set; } = token;

	public int Count { get; set; } = count;
}
