/*
 * Contract for turning text, split by a given tokenizer, into a named profile.
 */
namespace Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

public interface IProfiler<out T>
	where T : IProfile
{
	T CreateProfile(string name, ITokenizer tokenizer, string text);
}
