using System.Collections;

namespace Zalvavia.Data.ORMapper
{
  #region IObjectSet Interface
  /// <summary>
  /// ObjectSet interface.
  /// </summary>
  public interface IObjectSet : IObjectPage, IList
  {
    /// <summary>
    /// Gets the object represented by the objectKey.
    /// </summary>
    /// <param name="objectKey">The key of the object requested.</param>
    /// <returns>The object with the objectKey; <b>null</b> otherwise.</returns>
    object GetObject( object objectKey );

    /// <summary>
    /// Adds the object with the specified key to the ObjectSet.
    /// </summary>
    /// <param name="objectKey">The key of the pbject to add.</param>
    /// <param name="entityObject">The object to add.</param>
    void Add( object objectKey, object entityObject );

    /// <summary>
    /// Removes the object with the specified key from the ObjectSet.
    /// </summary>
    void RemoveByKey( object objectKey );
  }
  #endregion

  #region InitialState Enumeration
  /// <summary>
  /// Its first three names match ObjectState, but it is a separate enum. Their numbers agree only
  /// while both keep this order.
  /// </summary>
  public enum InitialState
  {
    Inserted,
    Unchanged,
    Updated
  }
  #endregion
}
