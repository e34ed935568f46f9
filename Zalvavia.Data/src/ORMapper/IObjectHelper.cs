namespace Zalvavia.Data.ORMapper
{
  #region IObjectHelper Interface
  /// <summary>
  /// Provides a standard way to communicate with business objects.
  /// </summary>
  public interface IObjectHelper
  {
    #region Public Properties
    object this[string memberName] { get; set; }
    #endregion
  }
  #endregion

  #region ObjectStatus Enumeration
  /// <summary>
  /// Inserted is the zero value, so an unset state reads as Inserted, not Unknown.
  /// </summary>
  public enum ObjectState
  {
    Inserted,
    Unchanged,
    Updated,
    Deleted,
    Unknown
  }
  #endregion
}
