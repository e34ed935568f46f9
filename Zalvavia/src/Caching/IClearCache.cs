/*
 * Declares a single operation for emptying a cache.
 */
namespace Zalvavia.Caching;

public interface IClearCache
{
  void Clear();
}
