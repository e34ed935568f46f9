/*
 * Declares key kinds: auto, Guid, user, composite, or none.
 */
namespace Zalvavia.Data.ORMapper
{
  #region KeyType Enumeration
  public enum KeyType
  {
    Auto,
    Guid,
    User,
    Composite,
    None
  }
  #endregion
}
