using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Tokenizers;

/// <summary>
/// A word tokenizer that handles all kinds of word specialities.
/// It supports the concept of "Binding characters" - these are characters 
/// normally splitting words but still can be part of a legit word.
/// Furthermore it supports additional "breaking characters" - these are characters 
/// normally not splitting words but should split here.
/// </summary>
public class WordTokenizer : ITokenizer
{
	private readonly char[] _bindingCharsToKeep;
	private readonly char[] _additionalBreakingChars;
	private readonly int _maxWordLength;

	/// <summary>
	/// Creates a <see cref="WordTokenizer"/> with the given configuration.
	/// </summary>
	/// <param name="maxWordLength">Maximum length of the words to return</param>
	/// <param name="bindingCharsToKeep"><see cref="WordTokenizer"/></param>
	/// <param name="additionalBreakingChars"><see cref="WordTokenizer"/></param>
	public WordTokenizer(int maxWordLength, char[] bindingCharsToKeep, char[] additionalBreakingChars)
	{
		// Zero or a negative value disables the length limit.
		_maxWordLength = maxWordLength > 0 ? maxWordLength : int.MaxValue;
		_bindingCharsToKeep = bindingCharsToKeep;
		_additionalBreakingChars = additionalBreakingChars;
	}

	public IEnumerable<string> Tokenize(string text)
	{
		var inWord = false;
		var currentWord= new StringBuilder();

		foreach (var chr in text)
		{
			// Other characters inside a word, such as digits or punctuation, are skipped without
			// splitting, so "ab1c" becomes "abc".
			if (char.IsLetter(chr) || _bindingCharsToKeep.Contains(chr))
			{
				inWord = true; // used to not create token beginnings with binding chars
				currentWord.Append(chr);
			}
			else if (inWord)
			{
				if (char.IsWhiteSpace(chr) || _additionalBreakingChars.Contains(chr))
				{
					inWord = false;
					// Over-long words are discarded, not truncated, e.g. with limit 4 "house" is
					// dropped.
					if (currentWord.Length <= _maxWordLength)
						yield return currentWord.ToString().Trim(_bindingCharsToKeep);
					currentWord.Clear();
				}
			}
		}

		// The last word is emitted even without trailing whitespace; an empty word after a gap is
		// never emitted.
		if (currentWord.Length > 0 && currentWord.Length <= _maxWordLength)
			yield return currentWord.ToString().Trim(_bindingCharsToKeep);
	}
}
