using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Utils;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Tokenizers;

/// <summary>
///     A word tokenizer that created all the N-Grams (N-Gram token algorithm) whose length
///     matches the configured N-Gram length.
///     The <see cref="NGramUnderscoreFillTokenizer" /> also takes care about the corner cases
///     of the first N-Gram and return the last (N-1)-Grams (append _ characters) as well
/// </summary>
/// <inheritdoc />
public class NGramUnderscoreFillTokenizer : ITokenizer
{
	private readonly IList<int> _nGramLengths;

	/// <summary>
	///     Creates an <see cref="NGramUnderscoreFillTokenizer" /> with the given N-Gram length.
	/// </summary>
	/// <param name="nGramLengths">The N-Gram Lengths to tokenize.</param>
	public NGramUnderscoreFillTokenizer(IEnumerable<int> nGramLengths)
	{ 
		_nGramLengths = nGramLengths.OrderBy(i => i).ToList();
	}

	public IEnumerable<string> Tokenize(string text)
	{
		// One buffer per n-gram length, ordered ascending, so tokens for a character come out
		// shortest first.
		var buffers = new List<CircularBuffer<char>>(_nGramLengths.Count);

		// every token has to start with _[nGramLength-1]
		buffers.AddRange(_nGramLengths.Select(nGramLength => new CircularBuffer<char>(nGramLength) { '_' }));

		// initial word start detection, helps to not create to many tokens containing _ at the beginning
		var inWord = false;

		foreach (var c in text)
		{
			// building words here
			if (char.IsLetter(c))
			{
				inWord = true;

				foreach(var token in GetNewTokens(buffers, c))
					yield return token;
			}
			// whitespace marks the end of a word
			else if (inWord && char.IsWhiteSpace(c))
			{
				inWord = false;

				// One underscore per word gap; non-letter, non-space characters are dropped
				// without breaking the word.
				foreach (var token in GetNewTokens(buffers, '_'))
					yield return token;
			}
		}

		// word is completed, add _ characters until buffer is empty?
		foreach (var buffer in buffers)
		{
			// use this because the while loop changes the buffer
			buffer.Add('_');

			// Get(0) throws when the buffer is empty, which never happens here because of the
			// seeded underscore.
			while (buffer.Get(0) != '_')
			{
				yield return buffer.ToString();
				buffer.Add('_');
			}
		}
	}

	private static IEnumerable<string> GetNewTokens(List<CircularBuffer<char>> buffers, char character)
	{
		foreach (var buffer in buffers)
		{
			buffer.Add(character);

			// A token is emitted only once the buffer holds exactly its n-gram length of
			// characters.
			if (buffer.IsFull())
			{
				var result = new StringBuilder();

				foreach (var chr in buffer)
					result.Append(chr);

				yield return result.ToString();
			}
		}
	}
}
