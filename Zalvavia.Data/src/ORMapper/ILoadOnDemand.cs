namespace Zalvavia.Data.ORMapper
{
  #region ILoadOnDemand Interface
  /// <summary>
  /// Interface for deferred loading.
  /// </summary>
  public interface ILoadOnDemand
  {
    /// <summary>
    /// Whether the entity has been loaded.
    /// </summary>
    bool IsLoaded { get; }

    /// <summary>
    /// Reloads the entity from the db.
    /// </summary>
    void Resync();
  }
  #endregion
}
