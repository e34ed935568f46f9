/*
 * Read-only string settings looked up by a string key.
 */
namespace Zalvavia.Configuration;

public interface ISimpleSettings
{
  string this[string key] { get; }
}
