/*
 * Contract for splitting text into a sequence of string tokens.
 */
namespace Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

public interface ITokenizer
{
	IEnumerable<string> Tokenize(string text);
}
