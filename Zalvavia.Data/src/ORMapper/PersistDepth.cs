/*
 * Declares persist scope, single object or graph, and persist mode.
 */
namespace Zalvavia.Data.ORMapper
{
  public enum PersistDepth
  {
    SingleObject,
    ObjectGraph
  }

  #region PersistType Enumeration
  public enum PersistType
  {
    Persist,
    ReadOnly,
    Concurrent
  }
  #endregion
}
