/*
 * Contract for resolving variables within a content string.
 */
namespace Zalvavia.Configuration.Secrets;

public interface IVariableResolver
{
  string Resolve(string content);
}
