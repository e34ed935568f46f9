using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

/// <summary>
///     Creates tokenized profile of a text.
/// </summary>
[Serializable]
public class TokenProbabilityProfile : IProfile
{
	private TokenProbabilityProfile()
	{
	}

	const string SerialTokens = "TOKENS";
	const string SerialName = "NAME";

	/// <summary>
	/// Close to 1 for a profile made by TokenProbabilityProfiler, since it normalises over the kept
	/// tokens; floating-point sums may differ slightly.
	/// </summary>
	public double TotalPercentage => Tokens.Aggregate(0d, (d, tuple) => d + tuple.Probability);

	public List<TokenProbability> Tokens;

	public string Name { get; set; }

	/// <summary>
	/// Must read the same keys that GetObjectData writes.
	/// </summary>
	public TokenProbabilityProfile(SerializationInfo info, StreamingContext context)
	{
		Name = info.GetString(SerialName);
		Tokens = (List<TokenProbability>)info.GetValue(SerialTokens, typeof(List<TokenProbability>));
	}

	public TokenProbabilityProfile(string name, List<TokenProbability> tokens)
	{
		Tokens = tokens;
		Name = name;
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue(SerialName, Name);
		info.AddValue(SerialTokens, Tokens);
	}

	public override string ToString()
	{
		var stringBuilder = new StringBuilder();

		var i = 1;
		foreach (var tokenCount in Tokens)
		{
			// Invariant culture keeps the decimal point the same whatever the machine's locale.
			stringBuilder.Append(i++).Append(". ").Append(tokenCount.Token).Append(" : ").AppendLine(tokenCount.Probability.ToString(CultureInfo.InvariantCulture));
		}

		return stringBuilder.ToString();
	}
}

/// <summary>
/// Like TokenCount, this class has the Serializable attribute.
/// </summary>
[Serializable]
public class TokenProbability
{
	/// <summary>
	/// Parameterless constructor for serializers that set the properties afterwards.
	/// </summary>
	private TokenProbability()
	{
	}

	/// <summary>
	///     The token found or a string of those tokens separated by a split character.
	/// </summary>
	/// <example>
	///     The French Flag
	///     =>
	///     1: "The" (30%)
	///     2: "French" (30%)
	///     3: "Flag" (30%)
	///     4: "French Flag" (5%)
	///     5: "The French" (3%)
	///     6: "The French Flag" (2%)
	/// </example>
	public string Token { get; set; }

	/// <summary>
	///     The probability of this token as a 0-1 range.
	/// </summary>
	public double Probability { get; set; }

	public TokenProbability(string token, double probability)
	{
		Token = token;
		Probability = probability;
	}
}
