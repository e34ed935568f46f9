using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Rankers;

/// <summary>
///     Ranks two profiles according to the "out of place" distance algorithm
///     see http://www.let.rug.nl/vannoord/TextCat/Demo/textcat.html.
/// </summary>
public class OutOfPlaceRanker : IRanker<TokenCountProfile>
{
	private readonly double _notAvailablePenalty;

	public OutOfPlaceRanker(double notAvailablePenalty)
	{
		_notAvailablePenalty = notAvailablePenalty;
	}

	public List<Tuple<TokenCountProfile, double>> Rank(IEnumerable<TokenCountProfile> categories,
		TokenCountProfile profile)
	{
		// Ascending order, since a lower out-of-place distance means a closer match.
		return categories
			.Select(category => Tuple.Create(category, Similarity(profile, category)))
			.OrderBy(tuple => tuple.Item2).ToList();
	}


	/// <summary>
	///     Calculates the similarity between two N-Gram profiles using
	///     out of place distances (max. _notAvailablePenalty).
	/// </summary>
	/// <param name="profileA">The first N-Gram profile</param>
	/// <param name="profileB">The second N-Gram profile</param>
	/// <returns>out of place distance between the two profiles (max. _notAvailablePenalty)</returns>
	public double Similarity(TokenCountProfile profileA, TokenCountProfile profileB)
	{
		double distance = 0;

		var ngramsA = profileA.Tokens;
		var ngramsB = profileB.Tokens;

		// A null token list counts as empty, so comparing against it yields 0.
		for (var outer = 0; outer < ngramsA?.Count; ++outer)
		{
			var innerFound = false;

			for (var inner = 0; inner < ngramsB?.Count; ++inner)
				if (ngramsA[outer].Token.Equals(ngramsB[inner].Token))
				{
					innerFound = true;
					distance += Math.Abs(outer - inner);
					break;
				}

			if (!innerFound) distance += _notAvailablePenalty;
		}

		return distance;
	}
}
